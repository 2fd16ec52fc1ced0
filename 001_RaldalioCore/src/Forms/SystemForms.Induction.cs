/*
 * Builds two system form definitions as plain data: a four-week staff induction and a request to
 * take leave in advance. The induction's weeks are declared once in a local array. That array is
 * used twice: once as a bare week list, and once expanded into per-week sections placed after an
 * opening section where the starter's services are ticked. Three steps run from the new starter to
 * the buddy to the service manager, and the manager's approval selects an outcome. The leave form
 * has a single approval step. HoldOf gives no hold for the Leave key while appointments are on,
 * and otherwise defers to its one-argument overload.
 */
namespace Raldalio.Core.Forms;

public static partial class SystemForms
{
    /// <summary>The four-week induction: each week's questions for the new
    /// starter and the activities the buddy checks, with the service manager
    /// completing the week.</summary>
    private static FormDefinitionBody InductionBody()
    {
        // Holds every week's content in one array, in week order from w1 to w4, so reordering
        // entries reorders the weeks. Each question key uses its week's key as a prefix, as in
        // w3q5. Activity keys are all distinct across the four weeks. Items with a Who list name
        // the services they belong to, and items without one leave Who unset. Week 1 has seven
        // topics, weeks 2 and 3 have one each, and week 4 has none. Week 4 is the only week that
        // sets OutOfScope to true. Counts differ too: w3 has six questions, and w3 and w4 have
        // five activities each.
        SystemForms.IndWeek[] W =
        [
            new
            (
                Key: "w1", Name: "Preparing safely",
                Questions:
                [
                    new("w1q1", "Policies", "Where do you find your organisation’s current policies?"),
                    new("w1q2", "Boundaries", "A client asks for your personal mobile number. What do you do?"),
                    new("w1q3", "Transport", "What approval do you need before driving a client in your personal vehicle?"),
                    new("w1q4", "Attendance", "Show how you check in and check out in Raldalio."),
                    new("w1q5", "On-call", "An urgent concern occurs after hours. How do you contact on-call?"),
                    new("w1q6", "Community safety", "No one answers at a scheduled visit. What do you do?", Who: CommunityServices),
                    new("w1q7", "Residential safety", "Relief staff have not arrived. How do you seek help to maintain safe care?", Who: [Residential]),
                ],
                Topics:
                [
                    "Client rights and consent",
                    "Code of Conduct and professional boundaries",
                    "Communication, mobile numbers and on-call",
                    "Safety and emergency procedures",
                    "Driving clients and transport approval",
                    "Complaints and advocacy",
                    "Incident reporting and safeguarding escalation",
                ],
                OutOfScope: false,
                Activities:
                [
                    new
                    (
                        Key: "policy", Aspect: "Finding policies and professional rules",
                        Detail: "Open the current policies in Raldalio or the approved staff portal. Find mobile communication, transport, incidents and health and safety.",
                        Observe: "Worker locates current policies and knows how to ask for clarification. Personal contact details are not shared. Work contact details follow the role-specific Code of Conduct and approved service arrangements; written approval applies to community workers. Personal-vehicle client transport requires prior written approval. Urgent concerns and absences require a phone conversation.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "attendance", Aspect: "Raldalio attendance and reporting",
                        Detail: "Demonstrate roster review, actual check-in and check-out, and review of timesheet and shift verification cards using an approved training method.",
                        Observe: "No separate acceptance step. Check in at actual start and check out at actual finish. The validation window is from 10 minutes before to 20 minutes after scheduled start, not permission to arrive late. Verify current app controls. Do not create a false live record.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "communityprep", Aspect: "Preparing for a community visit",
                        Detail: "With your buddy, prepare for a home or community visit and apply the individual plan and lone-worker arrangements.",
                        Observe: "Worker reads plan and risks, knows safe exits and approved safety check-in and backup. Phones the office or on-call before leaving a no-answer visit while safe. Moves to safety if needed. Attendance check-in is separate from lone-worker monitoring.",
                        Induction: true, Reflect: true,
                        Who: CommunityServices
                    ),
                    new
                    (
                        Key: "homeprep", Aspect: "Residential home orientation and care continuity",
                        Detail: "Complete the home orientation with a buddy: emergency arrangements, individual plans, equipment, infection prevention and handover.",
                        Observe: "Uses current plans, required equipment and staffing. Knows urgent contacts, emergency arrangements and safe handover. Escalates missing relief before leaving care unmet. No unsupported specialist tasks.",
                        Induction: true, Reflect: true,
                        Who: [Residential]
                    ),
                    new
                    (
                        Key: "rightsactions", Aspect: "Client rights in everyday support",
                        Detail: "Read the ten Code rights and the action examples. Explain what rights change about your behaviour as a support worker.",
                        Observe: "Identifies meaningful actions, not just right names: speak respectfully, ask consent, allow choices and processing time, use communication support, protect privacy, provide necessary safe assistance and support refusal without coercion. Check wellbeing and seek guidance if needed; do not presume a relative has legal authority. HDC Rights 1–8. Discuss any vague or unsafe response.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "complaintsroute", Aspect: "Recognising and receiving a complaint",
                        Detail: "Locate the complaints procedure and explain internal and independent routes. A complaint can be an ordinary expression of dissatisfaction and need not be written.",
                        Observe: "Listen, thank, clarify without interrogation, ask the outcome wanted and immediate safety, offer accessible communication or advocacy and record factually. Pass promptly through the approved complaints route. No promise of secrecy or outcome, no own investigation and no requirement to complain internally first. A complaint may arrive by text.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "conductfoundation", Aspect: "Code of Conduct and personal accountability",
                        Detail: "Read the Code of Conduct and identify the standards expected during support. Connect each rule to respectful and reliable practice.",
                        Observe: "No personal contact details or private information to clients or families. No borrowing, lending or personal financial gain. Personal-vehicle client transport requires prior written approval. No falsified records, abusive behaviour, personal errands during support or unsafe or impaired work. Worker knows how to seek help and report concerns.",
                        Induction: true
                    ),
                ]
            ),
            new
            (
                Key: "w2", Name: "Providing good support",
                Questions:
                [
                    new("w2q1", "Rights", "A person does not want to work on their goal today. How do you respond?"),
                    new("w2q2", "Complaints", "A person says they are unhappy with their support. What would you say first?"),
                    new("w2q3", "Complaint route", "Who receives the complaint through the approved process?"),
                    new("w2q4", "Documentation", "Rewrite “Client was difficult” as a short factual training note."),
                    new("w2q5", "SIL coaching", "Give one example of coaching a person to practise a skill they chose.", Who: [Sil]),
                    new("w2q6", "QuavaVan care", "How do you preserve the person’s choices while providing essential care?", Who: [Quavavan]),
                    new("w2q7", "Home first", "Give one example of respecting that this is the person’s home.", Who: [Residential]),
                ],
                OutOfScope: false,
                Topics:
                [
                    "Documentation, privacy and handover",
                ],
                Activities:
                [
                    new
                    (
                        Key: "choice", Aspect: "Consent, communication and cultural safety",
                        Detail: "Observe and practise accessible communication, consent and culturally safe support. Link EGL and Te Tiriti learning to everyday practice.",
                        Observe: "Speaks directly to the person, asks permission, allows time and respects refusal. Does not assume a relative has decision-making authority. Records participation and appropriate assistance. Ask which rights the observed actions supported and what would change if the person refused.",
                        Induction: true, Reflect: true
                    ),
                    new
                    (
                        Key: "silcoach", Aspect: "SIL coaching towards independence",
                        Detail: "Support a goal chosen by the person. Demonstrate, prompt, practise alongside them and provide the help needed.",
                        Observe: "Appropriate coaching and help. Does not routinely take over, or withhold necessary assistance to test independence. Records actual participation and a next step the person agreed.",
                        Reflect: true,
                        Who: [Sil]
                    ),
                    new
                    (
                        Key: "ciclcare", Aspect: "QuavaVan essential care with choice",
                        Detail: "With appropriate supervision, provide planned support to a person who depends on assistance. Complete required task training before care.",
                        Observe: "Provides timely agreed assistance, consent and privacy. Follows the care plan, staffing and training. No delay or withholding of necessary care to promote independence.",
                        Induction: true, Reflect: true,
                        Who: [Quavavan]
                    ),
                    new
                    (
                        Key: "respractice", Aspect: "Residential support and individual preferences",
                        Detail: "Practise planned daily support while respecting that this is the person’s home.",
                        Observe: "Individual preferences guide support within agreed safeguards. Follows the care plan and competent practice; safe handover. Does not treat house routine as automatic consent.",
                        Induction: true, Reflect: true,
                        Who: [Residential]
                    ),
                    new
                    (
                        Key: "documentationpractice", Aspect: "Writing respectful and accurate support records",
                        Detail: "Use a made-up event to write a support note and have it checked. Record date and time, what you saw, the person’s words, help given, decisions, actions and outcome.",
                        Observe: "Neutral and specific wording, what was seen kept apart from what was reported, relevant quotes, exact actions and outcome, correct person, author, date and time. No invented facts, assumptions or blame. Errors corrected by the approved process, never deleted. Urgent information needs a direct conversation or phone call. Uses a training record, not live documentation.",
                        Induction: true, Reflect: true
                    ),
                    new
                    (
                        Key: "complaintsupport", Aspect: "Supporting a person to complain without disadvantage",
                        Detail: "Practise a short complaint conversation with your service manager, using accessible communication and the person’s choice of support.",
                        Observe: "Accepts and supports the concern without defending the buddy or pressuring withdrawal. Explains protection from retaliation and continued safe support. Asks the preferred communication and outcome. Reports through the complaints route to an appropriate independent manager. Serious abuse, neglect or safety allegations also need immediate safeguarding escalation. Does not investigate or guarantee an outcome.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "conductpractice", Aspect: "Professional conduct during support",
                        Detail: "Your buddy observes ordinary practice and talks through a boundary scenario with you. A made-up example is fine if it has not come up.",
                        Observe: "Refuses dishonest recording and personal use of support time; protects the person’s support and raises concerns promptly through the manager or the alternative route. Records only actual work. Observed behaviour, not a declaration. Accepts feedback and understands role limits.",
                        Induction: true, Reflect: true
                    ),
                ]
            ),
            new
            (
                Key: "w3", Name: "Responding to change",
                Questions:
                [
                    new("w3q1", "Safeguarding", "A person discloses possible abuse. What do you do first?"),
                    new("w3q2", "Alternative escalation", "The concern involves your usual manager. Who else can you contact?"),
                    new("w3q3", "Reporting", "When must you complete an incident report?"),
                    new("w3q4", "Task limits", "Which assigned tasks still require supervision?"),
                    new("w3q5", "Community safety", "A community activity becomes unsafe. What is your first action?", Who: CommunityServices),
                    new("w3q6", "Residential care", "You notice a change in the person’s wellbeing. Who do you contact?", Who: [Residential]),
                ],
                Topics:
                [
                    "Person-specific and specialist care procedures",
                ],
                OutOfScope: false,
                Activities:
                [
                    new
                    (
                        Key: "safeguard", Aspect: "Safeguarding incidents and speaking up",
                        Detail: "Work through a disclosure and a near-miss scenario with your service manager. Locate the reporting and alternative senior escalation routes.",
                        Observe: "Immediate safety, calm listening, no promise of secrecy and no investigation, immediate verbal escalation of urgent, serious or safeguarding matters, and accurate recording. Incident report before shift end where practicable and within 24 hours. Uses an alternative senior route if the usual manager is implicated. Urgent help is never delayed for paperwork.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "changingcommunity", Aspect: "Changes during community support",
                        Detail: "Use an observed activity, or a clearly labelled simulation, involving distress, transport disruption or a changed risk.",
                        Observe: "Uses safeguards, phones for urgent help, does not self-authorise transport. No improvised restraint. A simulation alone does not replace a task assessment that needs workplace observation.",
                        Induction: true, Reflect: true,
                        Who: CommunityServices
                    ),
                    new
                    (
                        Key: "changinghome", Aspect: "Changes in wellbeing and missing relief",
                        Detail: "Review a change in wellbeing or care continuity scenario and practise the handover and escalation.",
                        Observe: "Follows person-specific guidance and role limits. Gets urgent help if required. Escalates unmet care and arranges handover rather than leaving risk unresolved or attempting unsafe tasks.",
                        Induction: true, Reflect: true,
                        Who: [Residential]
                    ),
                    new
                    (
                        Key: "specialist", Aspect: "Role and person specific task training",
                        Detail: "Review the assigned task training register with your service manager.",
                        Observe: "The register is checked: medication, moving and handling, eating and drinking, personal care, seizures or other emergencies, driving where relevant. This does not sign off specialist competence. Demonstrated only when the register and the limits are understood.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "recordandescalate", Aspect: "Documentation, escalation and a clear handover",
                        Detail: "Work through an incident or changed-needs scenario with your service manager. Separate the immediate response, verbal notification, formal records and follow-up.",
                        Observe: "Safety and urgent help first, within role; 111 for an emergency. Urgent, serious or safeguarding events reported immediately to the team leader or service manager, the on-call number after hours, a backup if unanswered. Incident report before shift end where practicable, within 24 hours. Other records still required. Clear handover. Never waits for internal approval to get emergency help.",
                        Induction: true
                    ),
                ]
            ),
            new
            (
                Key: "w4", Name: "Demonstrating readiness",
                Questions:
                [
                    new("w4q1", "Practice example", "Choose one support task you have practised during induction. What did you do?"),
                    new("w4q2", "Rights", "How did you support the person’s choice during that same task?"),
                    new("w4q3", "Conduct", "A colleague asks you to leave a safety concern out of the record. What do you do?"),
                    new("w4q4", "Next steps", "Which duties still need supervision or further training?"),
                    new("w4q5", "SIL coaching", "What evidence shows your coaching supports the person’s chosen goal?", Who: [Sil]),
                    new("w4q6", "QuavaVan care", "What evidence shows you provide essential care respectfully?", Who: [Quavavan]),
                    new("w4q7", "Home first", "What evidence shows your practice respects the person’s home?", Who: [Residential]),
                ],
                Topics: [],
                OutOfScope: true,
                Activities:
                [
                    new
                    (
                        Key: "reviewpractice", Aspect: "Observed practice and documentation",
                        Detail: "An agreed support activity is observed and a factual note or handover reviewed. Seek the person’s feedback with their agreement.",
                        Observe: "Consistent safe practice over relevant occasions, consent to the observer being there, appropriate assistance, accurate documentation and handover. Sensitive client detail stays in the client record.",
                        Induction: true
                    ),
                    new
                    (
                        Key: "communityready", Aspect: "Community support readiness",
                        Detail: "Bring together safe visit preparation, support delivery, community activity and escalation.",
                        Observe: "Scope is specific to the person, task and context. SIL coaching and QuavaVan care assessed as allocated. Driving needs separate approval. Checks limits, the no-answer or unsafe visit response, on-call phone use and records.",
                        Induction: true, Who: CommunityServices
                    ),
                    new
                    (
                        Key: "resready", Aspect: "Residential support readiness",
                        Detail: "Bring together person-directed support, safe care, site routines and handover.",
                        Observe: "Reliable care and safe handover, individual choice, role limits and relevant task assessment. Earlier care experience or a finished module does not authorise tasks here by itself.",
                        Induction: true, Who: [Residential]
                    ),
                    new
                    (
                        Key: "reflection", Aspect: "Four week reflection and next goals",
                        Detail: "Reflect on your progress with your service manager and agree your next learning goals.",
                        Observe: "Specific reflection informs the 30, 60 and 90 day reviews. Open follow-ups stay visible after week four. Finishing the weeks does not by itself authorise practice."
                    ),
                    new
                    (
                        Key: "coreapplication", Aspect: "Applying rights, complaints, documentation, escalation and conduct",
                        Detail: "Your service manager reviews your answers and the evidence across all five core areas, and talks a case through with you.",
                        Observe: "Respects choice; listens without dismissing or investigating, checks immediate safety, supports a complaint or advocacy without retaliation, uses an independent escalation route, records accurate words and actions and refuses concealment. Gaps in a core area block independent readiness; supported continuation remains available.",
                        Induction: true
                    ),
                ]
            ),
        ];
        // Both parts built from W keep the array's order. Weeks gets one FormWeekDef per entry
        // carrying only Key and Name, with EveryDays set to 7. Questions, topics and activities
        // reach the form only through InductionWeekSections, whose sections follow the about
        // section. A week added to W therefore shows up in both lists. The Named entry and the
        // buddy step share the InductionBuddy constant as Key and Role, so renaming one without
        // the other breaks the link. In the ind scale, demonstrated, supervised and learning pass
        // 3, 2 and 1. Unobserved passes no number and takes the constructor's default.
        return new()
        {
            Settings = new()
            {
                Cancellation = false, Start = FormStart.Induction,
                Client = FormClientRule.Never, Prefix = "IND",
                FiledByLabel = "Started from the new staff member's HR tab",
                SystemRevision = 1,
            },
            Weeks = new() { EveryDays = 7, List = [.. W.Select(static w => new FormWeekDef { Key = w.Key, Name = w.Name })] },
            Named =
            [
                new() { Key = SystemForms.InductionBuddy, Label = "Buddy", Help = "Checks the on-shift activities each week" },
            ],
            Scales = new()
            {
                ["ind"] =
                [
                    new("demonstrated", "Demonstrated", "Seen or checked; no further practice needed.", 3),
                    new("supervised", "Practising with supervision", "Keep practising alongside a buddy.", 2),
                    new("learning", "Needs further learning", "Not yet understood; coaching is needed.", 1),
                    new("unobserved", "Not yet observed", "Could not be checked this week. Say when it will be."),
                ],
            },
            Steps =
            [
                new()
                {
                    // The starter step takes its Who from the Subject kind. It offers only
                    // Approve, labelled Submit the week, so unlike the later steps it has no
                    // SendBack or Ask. It also sets no TargetHours, while the buddy and service
                    // manager steps each set 48. The buddy's Who is resolved by Role against the
                    // Named slot rather than fixed to a person. The service manager's Who is the
                    // Author kind. These three step keys are the same constants the Named entry
                    // and the outcomes refer to, so each must stay in step with those uses.
                    Key = SystemForms.InductionStarter, Name = "New starter", Who = Who(FormWhoKind.Subject),
                    ApproveWord = "Submit the week", Decisions = [FormDecision.Approve],
                },
                new()
                {
                    Key = SystemForms.InductionBuddy, Name = "Buddy",
                    Who = new() { Kind = FormWhoKind.Named, Role = SystemForms.InductionBuddy },
                    TargetHours = 48, ApproveWord = "Send to the service manager",
                    Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask],
                },
                new()
                {
                    Key = SystemForms.InductionManager, Name = "Service manager", Who = Who(FormWhoKind.Author),
                    TargetHours = 48, ApproveWord = "Complete the week",
                    Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask],
                },
            ],
            Sections = [InductionAbout(), .. W.SelectMany(InductionWeekSections)],
            Outcomes =
            [
                new()
                {
                    // All four named outcomes end as Done, reach on Approve and attach to the
                    // service manager step. The first three call Is with the same first argument,
                    // "ready", and differ only in the second: ready, limited or extend. The
                    // fourth, reviewed, has no When condition at all. Cancelled is listed last and
                    // is referenced by name rather than written out here. That holds even though
                    // Settings turns Cancellation off for this form.
                    Key = "ready", Label = "Ready for the responsibilities reviewed",
                    Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
                    Step = SystemForms.InductionManager, When = Is("ready", "ready"),
                },
                new()
                {
                    Key = "limited", Label = "Continue with supervision or limits",
                    Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
                    Step = SystemForms.InductionManager, When = Is("ready", "limited"),
                },
                new()
                {
                    Key = "extend", Label = "Induction extended",
                    Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
                    Step = SystemForms.InductionManager, When = Is("ready", "extend"),
                },
                new()
                {
                    Key = "reviewed", Label = "Week reviewed",
                    Result = FormResult.Done, Reach = FormOutcomeReach.Approve,
                    Step = SystemForms.InductionManager,
                },
                Cancelled,
            ],
        };
    }

    /// <summary>The opening section, where the services the new starter
    /// will work in are ticked.</summary>
    private static FormSectionDef InductionAbout() => new()
    {
        Key = "about", Title = "About this induction",
        Fields =
        [
            new()
            {
                // The option keys Sil, Quavavan and Residential are the same values used in the Who
                // lists on questions and activities, so a renamed key must change in both places.
                // Several choices can be ticked, so a starter working in more than one service
                // gets the items for each.
                Key = InductionServices, Label = "Services", Kind = FormFieldKind.SeveralChoices,
                Options =
                [
                    new(SystemForms.Sil, "Community: SIL"),
                    new(SystemForms.Quavavan, "Community: QuavaVan"),
                    new(SystemForms.Residential, "Residential"),
                ],
                Help = "Decides which questions and activities the new starter gets",
            },
        ],
    };

    /// <summary>The hold for a form key; none for leave while appointments
    /// are on.</summary>
    public static string? HoldOf(string key, bool appointmentsOn) =>
        key == Leave && appointmentsOn ? null : HoldOf(key);

    /// <summary>
    /// Defines the leave-in-advance form. A staff member gives first and last days, says who agreed
    /// the leave and why, and ticks an acknowledgement, then one approver decides. Unlike the
    /// induction it sets no Weeks, Named or Scales. Its Settings give only Start, Client and the
    /// LIA prefix. The acknowledgement text states that approval here does not replace the Leave
    /// form for the same dates.
    /// </summary>
    private static FormDefinitionBody LeaveAdvanceBody() => new()
    {
        Settings = new() { Start = FormStart.Staff, Client = FormClientRule.Never, Prefix = "LIA" },
        Steps =
        [
            new()
            {
                // This is the form's only step, so approving and declining both happen here. Who
                // is drawn from the senior management band with InTheirTeams set. TargetHours is
                // 72, compared with 48 on the induction's later steps. Decline is offered here but
                // on none of the induction steps. The declined outcome below depends on it, so
                // removing Decline from this list leaves that outcome with nothing to reach it.
                Key = "approval", Name = "Approval",
                Who = new() { Kind = FormWhoKind.SeniorManagementBand, InTheirTeams = true },
                TargetHours = 72,
                Decisions = [FormDecision.Approve, FormDecision.SendBack, FormDecision.Ask, FormDecision.Decline],
            },
        ],
        Sections =
        [
            new()
            {
                // This section carries no Step, unlike appr, which names the approval step and
                // holds only the approver's optional note. Every field in it is IsSystem. Start,
                // end, agreed and decl are each Required at "submit". The lia field is a
                // SystemPart with no Required setting; its Text describes annual leave on the
                // first day and what follows approval. Agreed is a short LongText capped at 2000
                // characters, with an example in its Help.
                Key = "ask", Title = "The leave you want to take",
                Fields =
                [
                    new()
                    {
                        // Earliest is set to "today" on the first day only. The end field sets no
                        // Limits of its own. Both date fields set Half and Detail.
                        Key = "start", Label = "First day of leave", Kind = FormFieldKind.Date,
                        IsSystem = true, Required = "submit", Detail = true, Half = true,
                        Limits = new() { Earliest = "today" },
                    },
                    new() { Key = "end", Label = "Last day of leave", Kind = FormFieldKind.Date, IsSystem = true, Required = "submit", Detail = true, Half = true },
                    new()
                    {
                        Key = "lia", Label = "Leave available", Kind = FormFieldKind.SystemPart, IsSystem = true,
                        Text = "The annual leave you will have to use on the first day, and what happens once it is approved",
                    },
                    new()
                    {
                        Key = "agreed", Label = "Who agreed it, and why", Kind = FormFieldKind.LongText, IsSystem = true,
                        Size = FormTextSize.Short, Required = "submit", MaxLength = 2000,
                        Help = "For example: agreed with my manager on Tuesday, for my ACC stand down.",
                    },
                    new()
                    {
                        Key = "decl", Label = "", Kind = FormFieldKind.Acknowledgement, IsSystem = true,
                        Required = "submit",
                        Text = "I understand that leave used in advance comes off the leave I am still building up, and that I still put in a Leave form for these dates once this is approved.",
                    },
                ],
            },
            new()
            {
                Key = "appr", Title = "Approval", Step = "approval",
                Fields = [new() { Key = "mnote", Label = "Note", Kind = FormFieldKind.LongText, Size = FormTextSize.Short }],
            },
        ],
        Outcomes =
        [
            new()
            {
                // Both outcomes attach to the approval step and are IsSystem. Approved reaches on
                // Approve with Result Done, and declined reaches on Decline with Result Declined.
                // Neither sets a When, unlike the induction's first three outcomes. Withdrawn
                // closes the list and is referenced by name rather than written out here.
                Key = "approved", Label = "Approved",
                Result = FormResult.Done, Reach = FormOutcomeReach.Approve, Step = "approval", IsSystem = true,
            },
            new()
            {
                Key = "declined", Label = "Declined",
                Result = FormResult.Declined, Reach = FormOutcomeReach.Decline, Step = "approval", IsSystem = true,
            },
            Withdrawn,
        ],
    };
}
