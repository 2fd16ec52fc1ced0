/*
 * Builds, as one nested object returned by IncidentBody, the whole incident report form: its
 * settings, two approval steps, five sections of fields, level rules, outcomes, one follow-up
 * suggestion and a link to the Accident type. Staff fill in the "report" section when filing. The
 * client's team leader then works the Review step, whose "nature" field sets the level. The Levels
 * block reads that level to pick due hours and who is told, and for minor or moderate it lists
 * Sign-off as skipped. The step keys IncidentReview and IncidentSignOff recur in Steps, in each
 * section's Step, in Required and in the timing dictionaries, so they must stay consistent in all
 * of them.
 */
namespace Raldalio.Core.Forms;

public static partial class SystemForms
{
    /// <summary>
    /// Incident, accident and near-miss report: filed by staff, reviewed by
    /// the client's team leader, and signed off by senior management when the
    /// level is major or critical.
    /// </summary>
    private static FormDefinitionBody IncidentBody() => new()
    {
        Settings = new FormSettingsDef
        {
            Cancellation = false,
            Start = FormStart.Staff,
            Client = FormClientRule.Optional,
            Prefix = "INC",
            OnClientProfile = true,
            Feedback = true,
            SystemRevision = 3,
        },
        Steps =
        [
            new FormStepDef
            {
                // Review is listed before Sign-off, and the level timings give hours for both
                // keys. The TargetHours here (24) and on Sign-off (48) equal the major row in
                // Levels. Other rows use different hours: a critical review has 2 and a minor
                // review has 120. The reviewer can approve, send back, ask, or pass the form on
                // with HandOn or GiveOut, and those two decisions appear only on this step.
                // Sign-off is the only step offering SendBackWithActions.
                Key = IncidentReview,
                Name = "Review",
                Who = Who(FormWhoKind.ClientsTeamLeader),
                TargetHours = 24,
                Decisions =
                [
                    FormDecision.Approve,
                    FormDecision.SendBack,
                    FormDecision.Ask,
                    FormDecision.HandOn,
                    FormDecision.GiveOut,
                ],
            },
            new FormStepDef
            {
                Key = IncidentSignOff,
                Name = "Sign-off",
                Who = Who(FormWhoKind.SeniorManagementBand),
                TargetHours = 48,
                Decisions =
                [
                    FormDecision.Approve,
                    FormDecision.SendBackWithActions,
                    FormDecision.SendBack,
                    FormDecision.Ask,
                ],
            },
        ],
        Sections =
        [
            // Everything filled in while filing: what happened, where,
            // between whom, who was told.
            new FormSectionDef
            {
                // This section has no Step, unlike every later section. Its mandatory fields use
                // Required = "submit" instead of a step key, which makes them the answers needed
                // at filing. Fields with a When condition depend on an earlier answer in this
                // section: toldhow and toldat need told to be answered, and propwhat needs
                // property to be "yes". Conditions and minimums refer to options by the
                // lower-case, hyphenated form of their labels, for example "Not told" becomes
                // "not-told". A label and every key that refers to it have to change together.
                Key = "report",
                Title = "What happened",
                Fields =
                [
                    new FormFieldDef
                    {
                        // The client field has no Required, in line with Settings.Client being
                        // Optional, so a report can be filed with no client chosen. Among the
                        // fields that follow, date has Latest = "today", which rules out a future
                        // date. People involved needs at least one row (Fewest = 1), and each row
                        // records its own name, role and harm. Type of incident also needs at
                        // least one choice. Emergency services is required even though "None
                        // called" is an option, so the filer has to answer it explicitly either
                        // way.
                        Key = "client",
                        Label = "Client",
                        Kind = FormFieldKind.Client,
                        IsSystem = true,
                        Help = "If a client was involved",
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "date",
                        Label = "Date",
                        Kind = FormFieldKind.Date,
                        IsSystem = true,
                        Required = "submit",
                        Half = true,
                        Limits = new FormLimits { Latest = "today" },
                    },
                    new FormFieldDef { Key = "start", Label = "Start time", Kind = FormFieldKind.Time, Half = true },
                    new FormFieldDef { Key = "end", Label = "End time", Kind = FormFieldKind.Time, Half = true },
                    new FormFieldDef
                    {
                        Key = "where",
                        Label = "Where",
                        Kind = FormFieldKind.MeetingPlace,
                        IsSystem = true,
                        Required = "submit",
                    },
                    new FormFieldDef
                    {
                        Key = IncidentPeople,
                        Label = "People involved",
                        Kind = FormFieldKind.Rows,
                        RowNoun = "person",
                        IsSystem = true,
                        Required = "submit",
                        Help = "One row each, with their own harm",
                        Limits = new FormLimits { Fewest = 1 },
                        Sub =
                        [
                            new FormFieldDef { Key = PersonName, Label = "Name", Kind = FormFieldKind.ShortText },
                            new FormFieldDef
                            {
                                Key = PersonRole,
                                Label = "Who they are",
                                Kind = FormFieldKind.OneChoice,
                                Options = Opts(["Client", "Staff", "Visitor", "Member of the public"]),
                            },
                            new FormFieldDef
                            {
                                Key = PersonHarm,
                                Label = "Harm",
                                Kind = FormFieldKind.OneChoice,
                                Options = Opts(["Not hurt", "First aid", "GP or nurse", "Hospital", "Death"]),
                            },
                        ],
                    },
                    new FormFieldDef
                    {
                        Key = "type",
                        Label = "Type of incident",
                        Kind = FormFieldKind.SeveralChoices,
                        Options = Opts(
                        [
                            "Injury",
                            "Aggression",
                            "Epileptic seizure",
                            "Socially offensive behaviour",
                            "Verbal abuse",
                            "Self harm",
                            "Medication error",
                            "Physical assault",
                            "Sexual assault",
                            "Abuse",
                            "Hospital admission",
                            "Theft",
                            "Police arrest",
                            "Death of client",
                            "Fire",
                            "Property damage",
                            "Missing person",
                            "Near miss",
                            "Other",
                        ]),
                        IsSystem = true,
                        Required = "submit",
                        Detail = true,
                        Limits = new FormLimits { Fewest = 1 },
                    },
                    new FormFieldDef
                    {
                        Key = "emergency",
                        Label = "Emergency services",
                        Kind = FormFieldKind.SeveralChoices,
                        Required = "submit",
                        Options = Opts(["None called", "Police", "Ambulance", "Fire service"]),
                    },

                    new FormFieldDef
                    {
                        Key = "told",
                        Label = "Who you told",
                        Kind = FormFieldKind.Person,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "toldhow",
                        Label = "How you told them",
                        Kind = FormFieldKind.OneChoice,
                        When = Answered("told"),
                        Half = true,
                        Options = Opts(["In person", "By phone", "By text", "By email"]),
                    },
                    new FormFieldDef
                    {
                        Key = "toldat",
                        Label = "When you told them",
                        Kind = FormFieldKind.Time,
                        When = Answered("told"),
                        Half = true,
                    },

                    new FormFieldDef
                    {
                        Key = "before",
                        Label = "Before it happened",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Medium,
                    },
                    new FormFieldDef
                    {
                        Key = "desc",
                        Label = "What happened",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Fill,
                        Required = "submit",
                        Help = "In your own words",
                    },
                    new FormFieldDef
                    {
                        Key = "acts",
                        Label = "What you did",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Medium,
                        Required = "submit",
                    },

                    new FormFieldDef
                    {
                        Key = "property",
                        Label = "Property damaged",
                        Kind = FormFieldKind.YesNo,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "propwhat",
                        Label = "What was damaged",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Short,
                        When = Is("property", ["yes"]),
                    },
                    new FormFieldDef
                    {
                        Key = "meds",
                        Label = "Medication involved",
                        Kind = FormFieldKind.YesNo,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "restrictive",
                        Label = "Restrictive practice used",
                        Kind = FormFieldKind.YesNo,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "witnesses",
                        Label = "Witnesses",
                        Kind = FormFieldKind.ShortText,
                        MaxLength = 200,
                        Half = true,
                        Help = "Names, or none",
                    },
                    new FormFieldDef
                    {
                        Key = "files",
                        Label = "Files",
                        Kind = FormFieldKind.Documents,
                        Help = "Photos or anything else that helps",
                    },
                ],
            },

            // Filled in in the review: what level this is, why, who else
            // needs to know, and whether the plan or staff practice was to blame.
            new FormSectionDef
            {
                Key = ExpenseReviewStep,
                Title = "Review",
                Step = IncidentReview,
                Fields =
                [
                    new FormFieldDef
                    {
                        // Levels.Field names this "nature" field, so the key chosen here selects a
                        // timing row. Critical gives 2 hours for review and 24 for sign-off and is
                        // urgent. Major gives 24 and 48 and is also urgent. Moderate gives 72 for
                        // review and minor gives 120, and both skip sign-off. Critical and major
                        // tell the client's team leader and senior management and name senior
                        // management as the overdue contact. Moderate and minor tell only the team
                        // leader and name the author's manager. The field is required at the
                        // review step, not at submit, so filing does not need a level.
                        Key = "nature",
                        Label = "Level",
                        Kind = FormFieldKind.Scale,
                        IsSystem = true,
                        Required = IncidentReview,
                        Help = "Minor and Moderate close here. Major and Critical go on to sign-off.",
                        ScaleLevels =
                        [
                            new FormLevelDef
                            {
                                // The four levels are listed from least to most serious. Only
                                // major and critical have Serious = true, and these are the two
                                // levels that keep the sign-off step. Minimums read the "type"
                                // answers and set the lowest allowed level: "Sexual assault",
                                // "Hospital admission" or "Missing person" needs at least major,
                                // and "Death of client" needs critical. For example, a report with
                                // the types Injury and Missing person cannot be rated minor or
                                // moderate, so it keeps sign-off. The keys in these minimums must
                                // match the hyphenated type option keys.
                                Key = "minor",
                                Name = "Minor",
                                Note = "No injury or a scratch. Nothing broken. No change to the day's plan.",
                            },
                            new FormLevelDef
                            {
                                Key = "moderate",
                                Name = "Moderate",
                                Note = "First aid, or damage that needs a repair. The day's plan changed.",
                            },
                            new FormLevelDef
                            {
                                Key = "major",
                                Name = "Major",
                                Note = "A doctor or hospital, or damage over $1,000, or police called.",
                                Serious = true,
                            },
                            new FormLevelDef
                            {
                                Key = "critical",
                                Name = "Critical",
                                Note = "A life at risk, a hospital admission, or someone missing.",
                                Serious = true,
                            },
                        ],
                        Minimums = new FormScaleMinimums(
                            "type",
                            [
                                new FormScaleMinimum("sexual-assault", "major"),
                                new FormScaleMinimum("hospital-admission", "major"),
                                new FormScaleMinimum("missing-person", "major"),
                                new FormScaleMinimum("death-of-client", "critical"),
                            ]),
                    },
                    new FormFieldDef
                    {
                        Key = "levelwhy",
                        Label = "Why this level",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Short,
                        Required = IncidentReview,
                    },
                    new FormFieldDef
                    {
                        Key = "account",
                        Label = "The client's account",
                        Kind = FormFieldKind.LongText,
                        Help = "In their words",
                    },
                    new FormFieldDef
                    {
                        Key = "accountby",
                        Label = "Taken by",
                        Kind = FormFieldKind.Person,
                        When = Answered("account"),
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "accountat",
                        Label = "Taken on",
                        Kind = FormFieldKind.DateTime,
                        When = Answered("account"),
                        Half = true,
                    },

                    new FormFieldDef
                    {
                        Key = "recent",
                        Label = "Incidents in the last 90 days",
                        Kind = FormFieldKind.SystemPart,
                        IsSystem = true,
                        RecentDays = 90,
                        Text = "The client's other incident reports in the 90 days before this one, read from Forms",
                    },

                    new FormFieldDef
                    {
                        Key = "planok",
                        Label = "Plan followed?",
                        Kind = FormFieldKind.YesNo,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "plan",
                        Label = "Plan concerned",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Short,
                        OfferClientPlans = true,
                    },
                    new FormFieldDef
                    {
                        Key = "factors",
                        Label = "Contributing factors",
                        Kind = FormFieldKind.SeveralChoices,
                        Options = Opts(
                        [
                            "Communication",
                            "Staff practice",
                            "Environment",
                            "Change in routine",
                            "Health or medication",
                            "Other people",
                            "Unknown",
                        ]),
                    },

                    new FormFieldDef
                    {
                        Key = "family",
                        Label = "Family or whānau",
                        Kind = FormFieldKind.OneChoice,
                        Required = IncidentReview,
                        Half = true,
                        Options = Opts(["Told", "Not told"]),
                    },
                    new FormFieldDef
                    {
                        Key = "famwho",
                        Label = "Who was told",
                        Kind = FormFieldKind.ShortText,
                        MaxLength = 80,
                        When = Is("family", ["told"]),
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "famdate",
                        Label = "When",
                        Kind = FormFieldKind.Date,
                        When = Is("family", ["told"]),
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "famwhy",
                        Label = "Why not",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Short,
                        When = Is("family", ["not-told"]),
                        Required = IncidentReview,
                    },
                    new FormFieldDef
                    {
                        Key = "notify",
                        Label = "Notifications",
                        Kind = FormFieldKind.SeveralChoices,
                        Required = IncidentReview,
                        Options = Opts(
                        [
                            "None needed",
                            "Police",
                            "Funder or NASC",
                            "Oranga Tamariki",
                            "WorkSafe",
                            "Health and Disability Commissioner",
                            "Coroner",
                        ]),
                    },
                    new FormFieldDef
                    {
                        Key = "debrief",
                        Label = "Debrief",
                        Kind = FormFieldKind.Date,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "debriefwho",
                        Label = "Debrief with",
                        Kind = FormFieldKind.ShortText,
                        MaxLength = 200,
                        When = Answered("debrief"),
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "monitor",
                        Label = "Ongoing monitoring?",
                        Kind = FormFieldKind.YesNo,
                        Required = IncidentReview,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "monitoron",
                        Label = "Monitored on",
                        Kind = FormFieldKind.LongText,
                        Size = FormTextSize.Short,
                        OfferClientPlans = true,
                        When = Is("monitor", ["yes"]),
                        Required = IncidentReview,
                        Help = "The risk, safeguard or plan item it is watched on",
                    },
                    new FormFieldDef
                    {
                        Key = "monitorwho",
                        Label = "Who watches it",
                        Kind = FormFieldKind.Person,
                        When = Is("monitor", ["yes"]),
                        Required = IncidentReview,
                        Half = true,
                    },
                    new FormFieldDef
                    {
                        Key = "monitorreview",
                        Label = "Review date",
                        Kind = FormFieldKind.Date,
                        When = Is("monitor", ["yes"]),
                        Required = IncidentReview,
                        Half = true,
                        Limits = new FormLimits { Earliest = "today" },
                    },
                ],
            },

            new FormSectionDef
            {
                Key = "practice-tl",
                Title = "Staff practice",
                Step = IncidentReview,
                ReadBy = [Who(FormWhoKind.AuthorsManager), Who(FormWhoKind.SeniorManagementBand)],
                Sub = "Seen by the staff member's manager and senior management",
                Fields =
                [
                    new FormFieldDef
                    {
                        // The team leader's feedback on the filer's practice sits in its own
                        // section, with ReadBy limited to the author's manager and senior
                        // management. This keeps it apart from the general Review section's
                        // fields. It belongs to the review step, has no Required, and may be left
                        // empty. Its counterpart is practice-gm at sign-off, which has the same
                        // readers. A major or critical report can therefore carry two separate
                        // practice notes.
                        Key = "practice",
                        Label = "Team leader",
                        Kind = FormFieldKind.LongText,
                        Help = "Feedback on the staff member's practice",
                    },
                ],
            },

            // Reported to the Ministry, checked, and only then closed.
            new FormSectionDef
            {
                Key = "sen",
                Title = "Sign-off",
                Step = IncidentSignOff,
                Fields =
                [
                    new FormFieldDef
                    {
                        // The acknowledgement starts a chain of conditions. ministrysent applies
                        // only once this field is answered, and ministrydate applies only when
                        // ministrysent is "yes". ministrysent is required at sign-off with MustBe
                        // = "yes", so answering "no" leaves the form unable to be approved, and
                        // MustBeWords tells the signer to send back or ask instead. The date sent
                        // cannot be later than today. The checklist has exactly five options and
                        // Fewest = 5, so every item must be ticked. Adding a sixth option without
                        // raising Fewest would let one item go unticked.
                        Key = "ministry",
                        Label = "Ministry",
                        Kind = FormFieldKind.Acknowledgement,
                        Text = "Critical incident to report to the Ministry",
                    },
                    new FormFieldDef
                    {
                        Key = "ministrysent",
                        Label = "Sent to the Ministry?",
                        Kind = FormFieldKind.YesNo,
                        When = Answered("ministry"),
                        Half = true,
                        Required = IncidentSignOff,
                        Limits = new FormLimits
                        {
                            MustBe = "yes",
                            MustBeWords = "Send it to the Ministry before signing off. Send back or ask someone meanwhile.",
                        },
                    },
                    new FormFieldDef
                    {
                        Key = "ministrydate",
                        Label = "Date sent",
                        Kind = FormFieldKind.Date,
                        When = Is("ministrysent", ["yes"]),
                        Half = true,
                        Required = IncidentSignOff,
                        Limits = new FormLimits { Latest = "today" },
                    },
                    new FormFieldDef
                    {
                        Key = "senc",
                        Label = "Comments",
                        Kind = FormFieldKind.LongText,
                    },
                    new FormFieldDef
                    {
                        Key = "checklist",
                        Label = "Before it closes",
                        Kind = FormFieldKind.SeveralChoices,
                        Required = IncidentSignOff,
                        Help = "Tick each one to approve",
                        Options = Opts(
                        [
                            "Immediate safety and wellbeing concerns addressed",
                            "Notifications and escalations done",
                            "Every required action complete",
                            "Safeguards, risks and the support plan reviewed",
                            "Ongoing work handed on, with an owner and a review date",
                        ]),
                        Limits = new FormLimits { Fewest = 5 },
                    },
                ],
            },
            new FormSectionDef
            {
                Key = "practice-gm",
                Title = "Staff practice · sign-off",
                Step = IncidentSignOff,
                ReadBy = [Who(FormWhoKind.AuthorsManager), Who(FormWhoKind.SeniorManagementBand)],
                Sub = "Seen by the staff member's manager and senior management",
                Fields =
                [
                    new FormFieldDef
                    {
                        // This section has the same shape and readers as practice-tl but is tied
                        // to the sign-off step. It therefore applies only to reports whose level
                        // keeps that step, which means major or critical. Its key "practicegm"
                        // differs from "practice", so the team leader's note and this one are
                        // stored under separate keys on the same report. The label says general
                        // manager, while the step itself is assigned to the senior management
                        // band.
                        Key = "practicegm",
                        Label = "General manager",
                        Kind = FormFieldKind.LongText,
                        Help = "Feedback on the staff member's practice",
                    },
                ],
            },
        ],
        Levels = new FormLevelsDef
        {
            Field = "nature",
            Timings = new Dictionary<string, FormLevelTiming>
            {
                ["critical"] = new()
                {
                    Told = [Who(FormWhoKind.ClientsTeamLeader), Who(FormWhoKind.SeniorManagementBand)],
                    DueHours = new Dictionary<string, int> { [IncidentReview] = 2, [IncidentSignOff] = 24 },
                    Urgent = true,
                    Overdue = Who(FormWhoKind.SeniorManagementBand),
                },
                ["major"] = new()
                {
                    Told = [Who(FormWhoKind.ClientsTeamLeader), Who(FormWhoKind.SeniorManagementBand)],
                    DueHours = new Dictionary<string, int> { [IncidentReview] = 24, [IncidentSignOff] = 48 },
                    Urgent = true,
                    Overdue = Who(FormWhoKind.SeniorManagementBand),
                },
                ["moderate"] = new()
                {
                    Told = [Who(FormWhoKind.ClientsTeamLeader)],
                    DueHours = new Dictionary<string, int> { [IncidentReview] = 72 },
                    Skips = [IncidentSignOff],
                    Overdue = Who(FormWhoKind.AuthorsManager),
                },
                ["minor"] = new()
                {
                    Told = [Who(FormWhoKind.ClientsTeamLeader)],
                    DueHours = new Dictionary<string, int> { [IncidentReview] = 120 },
                    Skips = [IncidentSignOff],
                    Overdue = Who(FormWhoKind.AuthorsManager),
                },
            },
        },
        Outcomes =
        [
            new FormOutcomeDef { Key = "closed", Label = "Closed", Result = FormResult.Done, Reach = FormOutcomeReach.Approve },
            Withdrawn,
        ],
        Suggestions =
        [
            new FormSuggestionDef
            {
                // Just above, Outcomes define one finishing result, "closed", reached through
                // Approve, alongside the shared Withdrawn outcome. This single suggestion asks the
                // client's team leader to review the behaviour support plan within 7 days. Must =
                // true marks it as required rather than optional. Its When uses the same Is
                // condition as the field rules and tests the "type" answer for "aggression".
                // Related types such as Physical assault or Verbal abuse are not named, so they do
                // not trigger it.
                Key = "bsp",
                What = "Review the behaviour support plan",
                When = Is("type", ["aggression"]),
                Who = Who(FormWhoKind.ClientsTeamLeader),
                DueDays = 7,
                Must = true,
            },
        ],
        Links =
        [
            // An injury is the same event on two records.
            new FormLinkDef
            {
                // When the type answer matches "injury", the link targets the Accident form and
                // copies three answers across. The report's date goes to date, its start time goes
                // to the accident's time field, and its description goes to desc. Each
                // FormFieldMap pairs a key on this form with a key on the Accident form, so
                // renaming date, start or desc here means updating the map. End time, place,
                // people and harm are not mapped, so this link does not carry them over.
                ToType = Accident,
                When = Is("type", ["injury"]),
                Map =
                [
                    new FormFieldMap("date", "date"),
                    new FormFieldMap("start", "time"),
                    new FormFieldMap("desc", "desc"),
                ],
            },
        ],
    };
}
