namespace EvtaRel.UI.Manager
{
    using System;
    using System.Collections.Generic;
    using Raldalio.Application.DTOs.Manager;
    using Raldalio.Core.Enums;
    using Raldalio.Core.Plan;
    using Raldalio.Client.Funding;
    using EvtaRel.UI.Profile.Assessment;

    /// <summary>
    /// What the To-Do list shows about the plan assessment stages it follows,
    /// and what a click does about each
    /// </summary>
    public static class AssessmentToDoListRows
    {
        /// <summary>The kind every row of this set is under, and the key the colours and marks are read from</summary>
        public const string Kind = "assessment";

        /// <summary>What the counter calls a need for an assessment</summary>
        public const string PlanAssessment = "Plan assessment";

        public const string Tile = "Assessments";

        /// <summary>What the counter calls a due assessment</summary>
        public const string DueRecord = "Plan assessment";

        /// <summary>What a count of the set reports beside a person</summary>
        public const string TotalNoteFollowed = ", or an assessment with its reviewer or out for signing";

        /// <summary>
        /// Whether a row belongs to this set. The due row answers to <c>assessmentdue</c>, so both
        /// keys count.
        /// </summary>
        public static bool IsKind(string kind) => kind == Kind || kind == "assessmentdue";

        /// <summary>
        /// Whether a row sits at the top of its group. What is at stake is decided on the server and
        /// arrives as <c>Urgent</c>.
        /// </summary>
        public static bool Follows(ToDoListRow row) =>
            row.AssessmentStage is { } stage && AssessmentChainRules.Follows(stage, row.Urgent);

        /// <summary>
        /// Whether a row arrives where it is reached: one without a stage always does, and one with a
        /// stage as the chain's rules say.
        /// </summary>
        public static bool Arrives(ToDoListRow row) => row.AssessmentStage is not { } stage ||
            AssessmentChainRules.Arrives(stage);

        /// <summary>
        /// One row of the chain, shaped for the one way the To-Do list draws its rows.
        /// <paramref name="today"/> is the date the server read the dates against — the row depends
        /// on it and so is rebuilt when the date turns over.
        /// </summary>
        public static ToDoListRow? From(ManagerToDoListRowDto dto, DateTime today, int age)
        {
            // A row with no stage falls to the enum's default value and is built as that stage,
            // not dropped.
            var stage = dto.AssessmentStage.GetValueOrDefault();
            // A row without a type counts as a renewal, like a type that makes an agreement. This
            // decides the Approved wording and whether ReadyToPublish leads to the plan.
            var renewal = dto.AssessmentType is not { } type || AssessmentChainRules.MakesAgreement(type);
            var urgent = AssessmentChainRules.Urgent(stage, renewal, dto.AssessmentOverdue,
                dto.AuthorisationEnded);
            var due = stage == AssessmentStage.AssessmentDue;
            var key = KeyOf(dto, stage);
            var what = PlanAssessment;
            var clientId = dto.ClientId;
            var client = dto.ClientName;
            var group = dto.PrimaryTeamName ?? "No primary team";
            var teams = dto.TeamIds;
            // A due row, or one without a type, always reads as a plan assessment. Only a typed
            // row past the due stage names its kind.
            var record = due || dto.AssessmentType is not { } typeValue ? PlanAssessment :
                RecordOf(typeValue);
            var why = Sub(dto, stage, renewal);
            var who = Who(dto, stage);
            var raised = dto.SubmittedOn;
            // A due row has nothing received yet, so its stamp stays blank.
            var received = due ? string.Empty : FundingText.Stamp(dto.SubmittedOn);
            var detail = Why(dto, stage, renewal, urgent);
            // A due row that is not yet overdue has not started waiting, so its age counts as
            // zero.
            var waiting = due && !dto.AssessmentOverdue ? 0 : age;
            // The countdown never goes below zero. A date two days past that is not flagged
            // overdue reads "Today", and 3 days ahead reads "In 3 days". A due row with no date
            // reads "Due".
            var label = due && !dto.AssessmentOverdue ? dto.AssessmentDueOn is { } that ?
                CountDown(Math.Max(0, (that.Date - today).Days)) : "Due" :
                ToDoListRows.AgeLabel(age, urgent);
            // The age is shown only on urgent rows.
            var showAge = urgent;
            var route = Route(dto, stage, renewal);
            var dueOn = dto.AssessmentDueOn;
            return new ToDoListRow(key, what, clientId, client, group, teams, record, why, who, raised,
                received, detail, waiting, label, showAge, route,
                AssessmentStage: stage, AssessmentDueOn: dueOn);
        }

        /// <summary>
        /// What keeps one row's state apart from another stage's and from another assessment's.
        /// A returned row is keyed with the time it was sent, and an agreement stage with its
        /// agreement, so a fresh return or a fresh agreement is a fresh row.
        /// </summary>
        public static string KeyOf(ManagerToDoListRowDto dto, AssessmentStage stage) => stage switch
        {
            AssessmentStage.AssessmentDue => $"assessmentdue:{dto.ClientId}",
            AssessmentStage.Returned => $"{Kind}:{dto.AssessmentId}:returned:{dto.SubmittedOn.Ticks}",
            AssessmentStage.AgreementUnpublished or AssessmentStage.AwaitingPersonSignature
                or AssessmentStage.AwaitingProviderSignature or AssessmentStage.ReadyToFinalise =>
                $"{Kind}:{dto.AssessmentId}:{Word(stage)}:{dto.AgreementDocumentId}",
            _ => $"{Kind}:{dto.AssessmentId}:{Word(stage)}",
        };

        /// <summary>
        /// The key uses the stage's own name in lower case, so renaming a stage changes every key
        /// built from it and loses any state stored under the old key.
        /// </summary>
        private static string Word(AssessmentStage stage) => stage.ToString().ToLowerInvariant();

        /// <summary>
        /// What the row calls the record: the folder's own name for what kind of assessment it is.
        /// An assessment without a type is the comprehensive one.
        /// </summary>
        public static string RecordOf(MyPlanAssessmentType type)
        {
            // Uncategorised is shown as the comprehensive assessment, not under its own type name.
            return type == MyPlanAssessmentType.Uncategorised
                ? "Comprehensive assessment"
                : AssessmentWords.TypeName(type);
        }

        /// <summary>
        /// What the row says about the stage, in words — and the client's due date each time one is
        /// being worked from.
        /// </summary>
        public static string Sub(ManagerToDoListRowDto dto, AssessmentStage stage, bool renewal)
        {
            // A due row without a due date falls back to its service's name.
            return stage switch
            {
                AssessmentStage.AssessmentDue => dto.AssessmentDueOn is { } due ?
                    DueWords(due, dto.AssessmentOverdue) : dto.ServiceName,
                AssessmentStage.InProgress => dto.AssessmentDueOn is { } due ?
                    "In progress · " + Lower(DueWords(due, dto.AssessmentOverdue)) : "In progress",
                AssessmentStage.Returned => dto.AssessmentAuthorReviewed ?
                    "Returned · make the changes and submit it again" :
                    "Returned · make the changes",
                AssessmentStage.Submitted => dto.InReviewByName is { Length: > 0 } reviewer ?
                    "With " + reviewer + " for approval" : "Waiting for approval",
                AssessmentStage.ReadyToPublish => renewal ?
                    "Approved · generate the service agreement" : "Approved · finalise it",
                AssessmentStage.AgreementUnpublished => "Agreement not published",
                AssessmentStage.AwaitingPersonSignature =>
                    (dto.AgreementPersonSigned, dto.AgreementProviderSigned) switch
                    {
                        (false, false) => "Agreement waiting on both signatures",
                        (false, _) => "Agreement waiting on the client's signature",
                        _ => "Agreement waiting on the provider's signature",
                    },
                AssessmentStage.AwaitingProviderSignature =>
                    "Signed by both sides · finalise the agreement",
                _ =>
                    "Agreement finalised · finalise the assessment",
            };
        }

        /// <summary>
        /// Who the row names: the staff member the assessment is with, whichever way it went, and
        /// the service line while one is still to be made.
        /// </summary>
        public static string Who(ManagerToDoListRowDto dto, AssessmentStage stage)
        {
            // Returned and ready-to-publish rows name the submitter as the person who must act
            // next. Other stages name them only as a record of who sent it.
            return stage switch
            {
                AssessmentStage.AssessmentDue => "Service line",
                AssessmentStage.Returned or AssessmentStage.ReadyToPublish =>
                    dto.SubmittedByName is { Length: > 0 } author ? author : "Its reviewer",
                _ => dto.SubmittedByName is { Length: > 0 } reviewer ? reviewer : "Not recorded",
            };
        }

        /// <summary>What the row says is at stake — escalated when the ladder has escalated it.</summary>
        public static string Why(ManagerToDoListRowDto dto, AssessmentStage stage, bool renewal,
            bool urgent)
        {
            var line = stage switch
            {
                AssessmentStage.AssessmentDue => ToDoListRows.AssessmentDueWhy(dto.AssessmentOverdue,
                    dto.AssessmentDaysPast, dto.ServiceName),
                AssessmentStage.InProgress => (dto.AssessmentAuthorReviewed
                        ? "Finish it and submit it for approval"
                        : "Finish it and finalise it to make the plan live") +
                    (urgent ? " · past the assessment deadline, so the service agreement is waiting" : ""),
                AssessmentStage.Returned => dto.ReturnReason is { Length: > 0 } note ?
                    "“" + Clip(note) + "”" : "Sent back with changes to make",
                AssessmentStage.Submitted => "Nothing for you to do. It comes back here when it is approved or returned",
                AssessmentStage.ReadyToPublish => renewal ?
                    "The plan is live, and the service agreement is ready to generate from it" :
                    "The changes are live. Finalise it to start its new goals",
                AssessmentStage.AgreementUnpublished => "Publish it so it can be signed",
                AssessmentStage.AwaitingPersonSignature =>
                    urgent ? "The service authorisation has run out and the agreement is not signed yet" :
                    "Nothing for you to do until it is signed. It comes back here when both sides have",
                AssessmentStage.AwaitingProviderSignature =>
                    "Finalising the agreement finalises the assessment too",
                _ => "The agreement is finalised, and the assessment is not. Finalise it to start its new goals",
            };
            // Only AgreementUnpublished and the stages from AwaitingPersonSignature to
            // AwaitingProviderSignature get the count. With 3 agreements
            // the line ends "· 3 agreements from this assessment". A single agreement adds
            // nothing.
            return dto.AgreementCount > 1 && stage is AssessmentStage.AgreementUnpublished or (>= AssessmentStage.AwaitingPersonSignature and <= AssessmentStage.AwaitingProviderSignature) ?
                $"{line} · {dto.AgreementCount} agreements from this assessment" : line;
        }

        /// <summary>
        /// Where a row leads. A stage is worked from the person's assessment, and the agreement
        /// stages and a renewal ready to publish from the person's plan.
        /// </summary>
        public static string Route(ManagerToDoListRowDto dto, AssessmentStage stage, bool renewal)
        {
            // The renewal guard must come before the default arm. Without it, a ready renewal
            // would open the assessment instead of the plan.
            return stage switch
            {
                AssessmentStage.AssessmentDue => PlanRoute(dto.ClientId),
                AssessmentStage.ReadyToPublish when renewal => PlanRoute(dto.ClientId),
                AssessmentStage.AgreementUnpublished or AssessmentStage.AwaitingPersonSignature
                    or AssessmentStage.AwaitingProviderSignature =>
                    PlanRoute(dto.ClientId),
                _ => dto.AssessmentId is { } id ? $"/people/{dto.ClientId}/assessment/{id}" :
                    PlanRoute(dto.ClientId),
            };
        }

        /// <summary>Where a row is worked from when the page is on the phone: its person's page</summary>
        public static string PhoneRoute(ToDoListRow row) => PlanRoute(row.ClientId);

        public static string PlanRoute(int clientId) => $"/people/{clientId}?tab=plan";

        private static string DueWords(DateTime due, bool overdue) =>
            (overdue ? "Was due " : "Due ") + FundingText.Day(due);

        /// <summary>
        /// This expects at least one character, and it only ever receives DueWords output, which
        /// always starts with "Was" or "Due".
        /// </summary>
        private static string Lower(string words) =>
            char.ToLowerInvariant(words[0]) + words[1..];

        private static string CountDown(int days) => days switch
        {
            0 => "Today",
            1 => "In 1 day",
            _ => $"In {days} days",
        };

        private static string Clip(string note)
        {
            var one = note.ReplaceLineEndings(" ").Trim();
            // Line breaks become spaces so the quote stays on one line. A note longer than 120
            // characters keeps 119 of them plus the ellipsis, so the result is 120 long.
            return one.Length > 120 ? one[..119] + "…" : one;
        }
    }
}
