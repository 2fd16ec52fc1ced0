using Raldalio.Client;
using Raldalio.Core.Manager;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The rows of the manager's To do list, built from the rows SpManagerToDoListGet returns: what each line is about,
/// who it is from, why it is waiting, how urgent it is and where it opens.
/// </summary>
public static class ToDoListRows
{
    /// <summary>A plan review waiting on sign-off.</summary>
    public const string Review = "Review";

    public const string ServiceExit = "Service exit";

    public const string AgreementToSubmit = "Agreement to submit";
    public const string AgreementToSign = "Agreement to sign";

    public const string AccessRequest = "Access request";
    public const string AvailabilityRequest = "Availability request";

    /// <summary>A team lead asking another team's lead to cover.</summary>
    public const string CoverAsk = "Leave cover ask";

    /// <summary>The tile an ask is filed under.</summary>
    public const string CoverTile = "Leave cover";

    /// <summary>Where an ask is answered.</summary>
    public const string CoverAskRoute = "/teams?tab=requests";

    public const string Credential = "Credential";

    public const string NewPermission = "New permission";

    /// <summary>A form: one that has asked for something, handed back, or whose step is yours.</summary>
    public const string Form = "Form";

    /// <summary>A site-defined action whose due date has come round; may be a child of a form or stand alone.</summary>
    public const string FormAction = "Form action";

    /// <summary>A form you sent or approved in, kept until you have seen how it ended and press <see cref="ClearLabel"/>.</summary>
    public const string FormFollowed = "Followed form";

    /// <summary>The follow-up tile: fresh only when there is something to press <see cref="ClearLabel"/> on.</summary>
    public const string FollowingTile = "Following";

    /// <summary>Where the follow-up tile sits, 1-based.</summary>
    public const int FollowingRank = 3;

    /// <summary>The follow-up tile's hover text: these lines stay until they are cleared, so the count does not empty.</summary>
    public const string FollowingBand = "Following: forms you sent stay until you clear them, and forms you acted on stay until they close";

    /// <summary>What a form waiting on you reads as when no other movement applies.</summary>
    public const string WaitingBand = "Waiting on you";

    public const string FinalProbationReview = "Final probation review";

    /// <summary>
    /// A service authorisation within a week of running out: the next one has to be on its way from the NASC, or the
    /// line cannot be claimed against.
    /// </summary>
    public const string Authorisation = "Service authorisation";

    /// <summary>A staff review due from you as their manager.</summary>
    public const string StaffReviewDue = "Staff review";

    /// <summary>Required details that have never been recorded, summed across the people who lack them.</summary>
    public const string MissingRecords = "Missing records";

    /// <summary>A staff review of theirs has been finished and is for signing off.</summary>
    public const string StaffReviewToApprove = "Staff review to approve";

    /// <summary>Payment information returned for one fix and a resubmit.</summary>
    public const string PaymentReturned = "Payment information returned";

    /// <summary>Payment information submitted and waiting on a reviewer. In Quiet because nothing is owed from the to-do-list.</summary>
    public const string PaymentWaiting = "Payment information awaiting review";

    /// <summary>Payment information approved, showing once you have acknowledged receipt, until you clear the row.</summary>
    public const string PaymentApproved = "Payment information approved";

    /// <summary>A staff review of yours came back with changes to make.</summary>
    public const string StaffReviewReturned = "Staff review returned";

    /// <summary>Your journal came back, with what needs changing, so the day can be recorded again.</summary>
    public const string JournalReturned = "Journal returned";

    /// <summary>A goal with something owed.</summary>
    public const string PlanAlert = "Plan alert";

    /// <summary>A staff review of yours has been approved: meet the person, they add their comments, and you both sign.</summary>
    public const string StaffReviewApproved = "Staff review approved";

    public const string CheckIn = "Check in";
    public const string CheckOut = "Check out";
    public const string MissedCheckIn = "Missed check-in";
    public const string NoCheckOut = "Check-out missing";

    public const string VisitsTile = "Your shifts";

    /// <summary>The line's Who when the worker is the one its line is about, so it never repeats their own name.</summary>
    public const string VisitWho = "Your roster";

    /// <summary>The order the kinds are queued in.</summary>
    public static readonly string[] KindOrder =
    [
        FinalProbationReview, .. UrgentToDoListRows.Whats, CheckIn, MissedCheckIn, NoCheckOut, CheckOut,
        .. EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.Whats, Review, ServiceExit,
        .. OwnInvoiceToDoListRows.Whats, AgreementToSign, AgreementToSubmit, Authorisation, PaymentReturned,
        PaymentApproved, PaymentWaiting, JournalReturned, "Plan assessment",
        PlanAlert, StaffReviewToApprove, .. FeedbackToDoListRows.Whats, StaffReviewReturned, StaffReviewApproved,
        StaffReviewDue, .. InductionToDoListRows.Whats, "Offboarding",
        "Public holiday cover", "Hours over the pool", .. MeetingToDoListRows.Whats, "Shifts to approve",
        CoverAsk, AvailabilityRequest, AccessRequest, "Pharmacy account request", Form, FormAction,
        FormFollowed, Survey, Replies, MissingRecords, Credential, NewPermission
    ];

    /// <summary>How soon before it runs out a service authorisation counts as urgent.</summary>
    public const int AuthorisationUrgentWithinDays = 7;

    /// <summary>How soon an expiring credential counts as urgent.</summary>
    public const int CredentialUrgentWithinDays = 7;

    /// <summary>How long an expired credential stays urgent.</summary>
    public const int CredentialRecentDays = 30;

    /// <summary>The word beside an expired credential's age.</summary>
    public const string Overdue = "overdue";

    public const int WarnAfterDays = 7;

    /// <summary>How soon a service ending counts as urgent.</summary>
    public const int ExitUrgentWithinDays = 7;

    public const string PhoneCheckInRoute = "/appointments/visit/check-in";
    public const string PhoneCheckOutRoute = "/appointments/visit/check-out";

    /// <summary>Who a plan alert line is from.</summary>
    public const string PlanAlertWho = "From their plan";
    public const string ServiceLineWho = "Service line";

    /// <summary>The record's wording when the alert names no goal.</summary>
    public const string PlanAlertRecordFallback = "Goal";

    public const string JournalReturnedSub = "Rewrite it and send it again";
    public const string JournalReturnedWhy = "Your journal entry was sent back to you";

    public const string PaymentReturnedSub = "Fix it and save to resubmit";
    public const string PaymentReturnedNotYoursSub = "Returned · a manager changes it";
    public const string PaymentReturnedWhy = "A reviewer sent your payment information back";

    /// <summary>A survey for you to answer.</summary>
    public const string Survey = "Survey";

    public const string Replies = "Replies";

    /// <summary>Who a <c>paymentwaiting</c> line is from.</summary>
    public const string PaymentWaitingWho = "You";

    public const string PaymentApprovedSub = "Approved · press Clear once you have seen it";
    public const string PaymentApprovedWhy = "You can enter claims to this payee now";

    /// <summary>The word on a line's clear action.</summary>
    public const string ClearLabel = "Clear";

    public const string ClearTitle = "You have seen the approval. Clears this row; nothing else changes.";

    /// <summary>A followed form's Clear: the follow-up copy, not the approval copy above it.</summary>
    public const string FormClearTitle = "You have seen it. Clears this line; the form does not change.";

    public const string WithReviewer = "With a reviewer";

    public const string ClientMeta = "What is waiting on you, what you sent, and what has come back";

    /// <summary>Shown when nothing is waiting.</summary>
    public const string ClientEmptyTitle = "Nothing is waiting on you";

    public const string UrgentOnlyEmptyTitle = "Nothing urgent is waiting on you";

    /// <summary>The line shown with <see cref="UrgentOnlyEmptyTitle"/>, whose only way out is the box it is about.</summary>
    public const string UrgentOnlyEmptyNote = "Turn off Urgent only to see the rest of your To do list.";

    public const string DismissLabel = "Dismiss";
    public const string DismissTitle = "Dismiss this alert?";
    public const string DismissingLabel = "Dismissing…";

    /// <summary>The note's tail while a supervision that is on is in the list.</summary>
    public const string TotalNoteSupervisionOn = ", or a supervision that is on";

    /// <summary>The note's tail while anything is being followed: sent or acted on, and nobody's to send.</summary>
    public const string TotalNoteFormsFollowed = ", or a form you are following";

    /// <summary>The note's lead when payment information you sent is with a reviewer.</summary>
    public const string TotalNoteWithSent = "waiting on you, or sent by you and with a reviewer";

    public const string ExitDeclinedWord = "Exit declined";
    public const string ExitDeclinedSub = "Correct it or withdraw it";
    public const string ExitDeclinedWhy = "A general manager sent your exit back";

    public const string AgreementWhy = "Signed, not yet sent to the NASC";

    /// <summary>Who an agreement to sign is from.</summary>
    public const string AgreementToSignWho = "Your service provider";

    public const string AgreementToSignWhy = "Your service agreement is ready for you to sign";

    /// <summary>The prefix that opens one agreement document on the services tab.</summary>
    public const string AgreementOpenScope = "agreement:";

    public const string AvailabilityWhy = "Asked to change their availability";

    /// <summary>Where the tile sends; each row carries the register the missing field's screen opens on it.</summary>
    public const string MissingRoute = "/people?tab=missing";

    /// <summary>Most fields named in a row's context, then &ldquo;and N more&rdquo;.</summary>
    public const int MissingItemsNamed = 3;

    public const int BatchKeysNamed = 3;

    /// <summary>The grant register with the new filter on, where a new permission is assigned.</summary>
    public const string PermissionsNewRoute = "/admin?tab=positions&view=perms&mode=permission";

    /// <summary>The order tiles are shown in.</summary>
    public static readonly string[] TileOrder =
    {
        "Urgent", VisitsTile, "Supervisions", "Probation", "Staff reviews", "Inductions", "Offboarding", "Plan reviews", "Assessments",
        "Plan alerts", "Client feedback", "Exits", "Invoices", "Agreements", "Service authorisations",
        "Payment information", "Journals", CoverTile, "Availability", "Public holidays", "Residential hours", "Meetings",
        "Shifts to approve", "Credentials", MissingRecords, "Forms", "Form actions", FollowingTile, "Surveys", "Replies",
        "Access requests", "Pharmacy accounts", "Permissions"
    };

    /// <summary>What a tile reads as when it holds one row. Tiles absent read as the tile itself.</summary>
    private static readonly Dictionary<string, string> TileOfOne = new(StringComparer.Ordinal)
    {
        [VisitsTile] = "Your shift",
        ["Supervisions"] = "Supervision",
        ["Staff reviews"] = StaffReviewDue,
        ["Inductions"] = "Induction",
        ["Plan reviews"] = "Plan review",
        ["Assessments"] = "Assessment",
        ["Plan alerts"] = PlanAlert,
        ["Exits"] = "Exit",
        ["Invoices"] = "Invoice",
        ["Agreements"] = "Agreement",
        ["Service authorisations"] = Authorisation,
        ["Journals"] = "Journal",
        ["Public holidays"] = "Public holiday",
        ["Shifts to approve"] = "Shift to approve",
        ["Credentials"] = Credential,
        ["Forms"] = Form,
        ["Form actions"] = FormAction,
        ["Surveys"] = "Survey",
        [Replies] = "Reply",
        ["Access requests"] = AccessRequest,
        ["Pharmacy accounts"] = "Pharmacy account"
    };

    /// <summary>Tiles shown before Show all.</summary>
    public const int TilesShown = 8;

    public const string PermissionSyncRecord = "New and split permissions are not in place yet";

    private const string VisaKey = "s_visa";

    public const string QueueNote = "Expired credentials, expiring credentials and new permissions each take one line: press it " +
        "to see them, or Open next for the first. Your priorities put the kinds you choose first.";

    public const string PrioritiesLead = "Only you see these. Every kind starts at Normal, so your To do list reads as it did until you " +
        "choose. High comes first, then Normal, then Low, and your order applies inside each. Nothing is hidden, " +
        "and every count stays the same.";

    public const string PrioritiesNotKept = "The server is older than Your priorities, so they last until you close Raldalio. They are kept once it is updated.";

    /// <summary>The owner's word on a Staff row: what they are acting on, not who sent it, because the owner sent theirs.</summary>
    public const string StaffMeta = "Everything waiting for you to act on";

    /// <summary>One row from the server's row, dated by when it was added where the server says so.</summary>
    public static ToDoListRow From(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today) => dto.AddedOn is { } added ? FromKind(dto, today) with { AddedOn = added } : FromKind(dto, today);

    private static ToDoListRow FromKind(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today)
    {
        today = today.Date;
        // Ages run on calendar days, not elapsed hours, and a submission dated after today is held
        // at 0 rather than going negative. For example, submitted 3 May 23:50 and seen on 4 May
        // 00:10 gives 1 day.
        var age = Math.Max(0, (today - dto.SubmittedOn.Date).Days);

        if (dto.Kind == "agreement") return FromAgreement(dto, today, age);
        if (dto.Kind == "agreementtosign") return FromAgreementToSign(dto, age);

        if (dto.Kind == "access") return FromAccess(dto, age);
        if (dto.Kind == "availability") return FromAvailability(dto, age);
        if (dto.Kind == "coverask") return FromCoverAsk(dto, today, age);
        if (dto.Kind == "credential") return FromCredential(dto, today, age);
        // Permissions are aged from the NZ-local date of SubmittedOn, not its raw date. This
        // matches the NZ conversion that FromPermission and FromPermissionBatch apply to the row's
        // Added.
        if (dto.Kind == "permission") return FromPermission(dto, Math.Max(0, (today - Raldalio.Core.Time.NzClock.ToNz(dto.SubmittedOn).Date).Days));
        if (dto.Kind == "form") return FromForm(dto, age);
        if (dto.Kind == "staffreview") return FromStaffReview(dto, age);
        if (dto.Kind == "reviewdue") return FromReviewDue(dto, today, age);
        if (dto.Kind is "reviewapprove" or "reviewreturned" or "reviewmeet") return FromReviewPath(dto, age);
        if (dto.Kind == "authorisation") return FromAuthorisation(dto, today, age);
        if (AssessmentToDoListRows.IsKind(dto.Kind)) return AssessmentToDoListRows.From(dto, today, age);
        if (dto.Kind == "missing") return FromMissing([dto]);
        if (dto.Kind == "exitnotice") return FromExitNotice(dto, today, age);
        if (dto.Kind == "exitdeclined") return FromExitDeclined(dto, age);
        if (dto.Kind == "paymentreturned") return FromPaymentReturned(dto, age);
        if (dto.Kind == "paymentwaiting") return FromPaymentWaiting(dto, age);
        if (dto.Kind == "replies") return FromReplies(dto, age);
        if (dto.Kind == "survey") return FromSurvey(dto, today, age);
        if (dto.Kind == "paymentapproved") return FromPaymentApproved(dto, age);
        if (dto.Kind == "journalreturned") return FromJournalReturned(dto, age);
        if (dto.Kind == "planalert") return FromPlanAlert(dto, age);
        if (dto.Kind is "checkin" or "checkout" or "missedcheckin" or "nocheckout") return FromVisit(dto, today, age);
        if (EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.IsKind(dto.Kind)) return EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.From(dto, today, age);
        if (dto.Kind == "induction") return InductionToDoListRows.From(dto, today, age);
        if (dto.Kind == "offboarding") return OffboardingToDoListRows.From(dto, today, age);

        // The submitter is carried as WorkerId because PhoneRoute hands it to
        // UrgentToDoListRows.PhoneRoute for these rows.
        if (UrgentToDoListRows.IsKind(dto.Kind)) return UrgentToDoListRows.From(dto, today, age) with { WorkerId = dto.SubmittedById };

        if (FeedbackToDoListRows.IsKind(dto.Kind)) return FeedbackToDoListRows.From(dto, today, age);
        if (dto.Kind == "holidayshort") return HolidayToDoListRows.From(dto, today, age);
        if (dto.Kind == "residentialpool") return PoolToDoListRows.From(dto, today, age);
        if (MeetingToDoListRows.IsKind(dto.Kind)) return MeetingToDoListRows.From(dto, today, age);
        if (dto.Kind == "pharmacyrequest") return PharmacyToDoListRows.From(dto, age);
        if (dto.Kind == "approvals") return ApprovalsToDoListRows.From(dto, today, age);
        if (dto.Kind == "owninvoice") return OwnInvoiceToDoListRows.From(dto, age);

        // Only "exit" and the review kinds reach this point. Every other kind has returned above,
        // so anything that is not an exit is built as a plan review.
        var isExit = dto.Kind == "exit";
        var who = dto.SubmittedByName is { Length: > 0 } submittedBy ? submittedBy : "Not recorded";

        // An exit is an end date, at most a last visit, and the report it came from: no fortnight clock or closing
        // date, so none is invented for it.
        string? about;
        string? meta;

        if (isExit)
        {
            about = dto.ServiceName ?? "Service line";
            meta = dto.AddedInError ? "Added in error · never ran"
                : dto.EndsOn is { } ended ? ended.Date < today ? "Ended " + Day(ended) : "Ends " + Day(ended)
                : "No end date on the exit";
        }
        else
        {
            about = dto.AssessmentType is { } type ? EvtaRel.UI.Profile.Assessment.AssessmentWords.TypeName(type) : "Assessment";
            meta = dto.SupportType is { Length: > 0 } leads ? EvtaRel.UI.Profile.Assessment.AssessmentWords.SupportTypeName(leads) : null;
        }

        // There is no count of days for an exit added in error or one with no end date. The null
        // then fails the `is <= ExitUrgentWithinDays` test below, so such an exit is never urgent.
        int? daysLeft = isExit && !dto.AddedInError && dto.EndsOn is { } endsOn ? (endsOn.Date - today).Days : null;
        // Past end dates give negative days and so also count as urgent. For example, ended 3 days
        // ago gives -3, which is <= 7.
        var urgent = isExit ? daysLeft is <= ExitUrgentWithinDays
            : dto.PastAssessmentDeadline;

        var why = isExit ? ExitWhy(dto.LetterSent, daysLeft, dto.AddedInError) : ReviewWhy(dto.ReturnedOn, dto.PastAssessmentDeadline, dto.InReviewByName, dto.InReviewSince);
        // A review opens its assessment when it has one; without one it opens the client's plan
        // tab.
        var route = isExit ? ExitRoute(dto) : dto.AssessmentId is { } id ? $"/people/{dto.ClientId}/assessment/{id}" : $"/people/{dto.ClientId}?tab=plan";

        // The key prefers the assessment, then the exit document, then the service line, so one
        // line yields one row per kind.
        return new ToDoListRow((dto.Kind + ":" + (dto.AssessmentId ?? dto.ExitDocumentId ?? dto.ServiceLineId)), isExit ? ServiceExit : Review, dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds, about, meta, who, dto.SubmittedOn, Stamp(dto.SubmittedOn), why, age, AgeLabel(age, urgent), urgent, route, isExit ? dto.ExitDocumentId : null, isExit ? dto.ServiceLineId : null);
    }

    /// <summary>A cancellation from the NASC loaded for a service line, ready for its exit.</summary>
    private static ToDoListRow FromExitNotice(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // With no end date the count is null, so the exit notice is not urgent.
        var daysLeft = dto.EndsOn is { } endsOn ? (endsOn.Date - today).Days : (int?)null;
        var urgent = daysLeft is <= ExitUrgentWithinDays;

        // No Added override and no document or line ids are passed here. The row opens through
        // ExitRoute alone.
        return new ToDoListRow(
            "exitnotice:" + (dto.ExitDocumentId ?? dto.ServiceLineId), ServiceExit,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            dto.ServiceName ?? ServiceLineWho,
            dto.EndsOn is { } notice ? notice.Date < today ? "Ended " + Day(notice) : "Ends " + Day(notice) : null,
            dto.SubmittedByName is { Length: > 0 } loaded ? loaded : "Not recorded",
            dto.SubmittedOn, Stamp(dto.SubmittedOn), NoticeWhy(dto.ReceivedOn), age, AgeLabel(age, urgent),
            urgent, ExitRoute(dto));
    }

    /// <summary>
    /// An exit the general manager sent back for correcting: the line is still the worker's to deal with, which is
    /// why it surfaces at all rather than resetting to draft without a sign.
    /// </summary>
    private static ToDoListRow FromExitDeclined(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // A declined exit is never urgent. It only asks for a correction or a withdrawal.
        return new ToDoListRow(
            "exitdeclined:" + (dto.ExitDocumentId ?? dto.ServiceLineId), ServiceExit,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            "Exit declined · " + (dto.ServiceName ?? ServiceLineWho),
            ExitDeclinedSub,
            dto.SubmittedByName is { Length: > 0 } decliner ? decliner : "A general manager",
            dto.SubmittedOn, Stamp(dto.SubmittedOn), ExitDeclinedWhy, age, AgeLabel(age, false),
            false, ExitRoute(dto));
    }

    /// <summary>A return and its reason: the row exists only while the information is Returned.</summary>
    /// <remarks>The payee keys the row, so a second payee returned while one was awaiting a fix is a second row rather than being lost behind it.</remarks>
    private static ToDoListRow FromPaymentReturned(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age) => new(
        $"paymentreturned:{dto.PaymentInformationId}", PaymentReturned,
        dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
        dto.ServiceName ?? "Payment information",
        PaymentReturnedSub,
        dto.SubmittedByName is { Length: > 0 } reviewer ? reviewer : "A reviewer",
        dto.SubmittedOn, Stamp(dto.SubmittedOn), dto.ReturnReason is { Length: > 0 } reason ? reason : PaymentReturnedWhy, age, AgeLabel(age, false),
        false, PaymentRoute(dto.ClientId, dto.PaymentInformationId))
    {
        // RecordSub replaces the Sub passed above when the payment cannot be changed from here, so
        // the line does not tell the reader to fix it.
        RecordSub = dto.PaymentChangeable ? PaymentReturnedSub : PaymentReturnedNotYoursSub,
        PaymentInformationId = dto.PaymentInformationId
    };

    /// <summary>A journal entry sent back to its writer; keyed by when it was returned, so a second return is a new line.</summary>
    private static ToDoListRow FromJournalReturned(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age) => new(
        dto.ReturnedOn is { } returned ? $"journalreturned:{dto.JournalId}:{returned.Ticks}" : $"journalreturned:{dto.JournalId}", JournalReturned,
        dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
        dto.JournalGoal is { Length: > 0 } goal ? goal : "Journal entry",
        dto.JournalType is { Length: > 0 } type ? type + " entry · rewrite it and send it again" : JournalReturnedSub,
        dto.SubmittedByName is { Length: > 0 } reviewer ? reviewer : "Its reviewer",
        dto.SubmittedOn, Stamp(dto.SubmittedOn), dto.ReturnReason is { Length: > 0 } reason ? reason : JournalReturnedWhy, age, AgeLabel(age, false),
        false, JournalReturnedRoute(dto.ClientId, dto.JournalId));

    /// <summary>A goal the server found with something owed. Dated the day it was assessed, so the fresh-since-last-visit box lights for it like any own line.</summary>
    private static ToDoListRow FromPlanAlert(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // A missing AlertKind is read as the enum's zero value.
        var alert = (Raldalio.Core.Enums.MyPlanAlertKind)dto.AlertKind.GetValueOrDefault();
        // Urgency rests on the alert's priority alone: High or above.
        var urgent = dto.AlertPriority >= Raldalio.Core.Enums.MyPlanCheckpointPriority.High;

        return new ToDoListRow(
            $"planalert:{dto.AlertObjectiveId}:{dto.AlertKind}", PlanAlert,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            dto.AlertGoal is { Length: > 0 } goalText ? goalText : PlanAlertRecordFallback,
            Raldalio.Core.Plan.PlanAlertRules.Title(alert), PlanAlertWho,
            dto.SubmittedOn, Day(dto.SubmittedOn), dto.AlertDetail is { Length: > 0 } detail ? detail : Raldalio.Core.Plan.PlanAlertRules.Title(alert), age, AgeLabel(age, urgent),
            urgent, PlanAlertRoute(dto.ClientId, dto.AlertObjectiveId, dto.AlertKind))
        {
            AlertObjectiveId = dto.AlertObjectiveId,
            AlertKind = dto.AlertKind
        };
    }

    /// <summary>A shift to check in or out of, named as the visit sends it to the phone.</summary>
    private static ToDoListRow FromVisit(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        var what = VisitWhat(dto.Kind);
        var urgent = what is MissedCheckIn or NoCheckOut;
        // A missing key becomes empty rather than null, so IsVisit still treats the row as a
        // visit.
        var key = dto.VisitKey ?? string.Empty;
        // With no visit times the window falls back to the submission time, and the end falls back
        // to the start.
        var start = dto.VisitStart ?? dto.SubmittedOn;
        var end = dto.VisitEnd ?? start;
        var slot = dto.VisitSlotFrom ?? dto.SubmittedOn;

        return new ToDoListRow(
            dto.Kind + ":" + key, what,
            dto.ClientId, dto.ServiceName is { Length: > 0 } service ? service : "Your shift", VisitWho, [],
            VisitWhen(start, end, today), null, VisitWho,
            slot, Stamp(slot), VisitWhy(what, dto.VisitExpiresAt, today), age, AgeLabel(age, urgent),
            urgent, VisitRoute(key, what == CheckIn),
            null, null, "Client", null, true, slot, null, null, null, null, key, dto.VisitExpiresAt,
            null, null, null, null, null, null, null, null, null, null, null, dto.VisitEnd);
    }

    private static string VisitWhat(string kind) => kind switch
    {
        "checkin" => CheckIn,
        "missedcheckin" => MissedCheckIn,
        "nocheckout" => NoCheckOut,
        _ => CheckOut
    };

    /// <summary>
    /// A row is a visit exactly when a key was set. Only FromVisit sets one.
    /// </summary>
    public static bool IsVisit(ToDoListRow row) => row.VisitKey is not null;

    /// <summary>Whether a row is still open: one with a closing time drops off once it has passed.</summary>
    public static bool Live(ToDoListRow row, DateTime now) => row.ExpiresAt is not { } expires || now < expires;

    /// <summary>
    /// A plain check-out is never announced as an arrival.
    /// </summary>
    public static bool Announces(ToDoListRow row) => row.What != CheckOut && AssessmentToDoListRows.Arrives(row);

    public static string VisitRoute(string key, bool checkIn = false) => "/appointments?visit=" + Uri.EscapeDataString(key) + "&attend=" + (checkIn ? "in" : "out");

    public static string VisitWhen(DateTime start, DateTime end, DateTime today) =>
        $"{VisitDay(start, today)} {Raldalio.Client.Appointments.RosterView.Clock(start)} – {Raldalio.Client.Appointments.RosterView.Clock(end)}";

    public static string VisitWhy(string what, DateTime? closes, DateTime today) => what switch
    {
        CheckIn => closes is { } until ? "Check-in is open until " + VisitAt(until, today) : "Check-in is open",
        MissedCheckIn => "Check-in was missed · you can still check out",
        NoCheckOut => "You have not checked out · tell us when you left",
        _ => "You are checked in · check out when you leave"
    };

    private static string VisitDay(DateTime d, DateTime today) => (d.Date - today.Date).Days switch
    {
        0 => "Today",
        -1 => "Yesterday",
        1 => "Tomorrow",
        _ => d.ToString("ddd d MMM", Raldalio.Core.NzCulture.Nz)
    };

    private static string VisitAt(DateTime t, DateTime today)
    {
        var clock = Raldalio.Client.Appointments.RosterView.Clock(t);

        // The day offset picks the wording. For example, a close at 14:00 tomorrow reads "14:00
        // tomorrow", and two days out reads "14:00" plus VisitDay's date.
        return (t.Date - today.Date).Days switch
        {
            0 => clock,
            1 => clock + " tomorrow",
            _ => clock + " " + VisitDay(t, today)
        };
    }

    public static string PlanAlertRoute(int clientId, int? objectiveId, int? kind) => $"/people/{clientId}/assessment?new=1&alert={objectiveId}.{kind}";

    /// <summary>Where a row opens on the phone, where that differs from its desktop route.</summary>
    public static string PhoneRoute(ToDoListRow row)
    {
        // Visit rows are checked first, so a visit always opens the phone check-in or check-out
        // page whatever else it carries.
        if (row.VisitKey is { } key) return (row.What == CheckIn ? PhoneCheckInRoute : PhoneCheckOutRoute) + "?key=" + Uri.EscapeDataString(key);
        if (row.SurveySendId is { } send) return $"/forms?survey={send}";
        if (row.What == PlanAlert && row.AlertObjectiveId is { } objective) return $"/people/{row.ClientId}?tab=plan&view=goal&item={objective}&alert={row.AlertKind}";
        if (row.AssessmentStage.HasValue) return AssessmentToDoListRows.PhoneRoute(row);
        if (UrgentToDoListRows.IsWhat(row.What)) return UrgentToDoListRows.PhoneRoute(row, row.WorkerId);
        if (FeedbackToDoListRows.IsWhat(row.What)) return FeedbackToDoListRows.PhoneRoute(row);

        // Rows that match none of the tests above keep their desktop route on the phone.
        return MeetingToDoListRows.IsWhat(row.What) ? MeetingToDoListRows.PhoneRoute(row) : row.Route;
    }

    public static string JournalReturnedRoute(int clientId, int? journalId) => $"/people/{clientId}?tab=plan&open=journal:return:{journalId}";

    /// <summary>
    /// The date is formatted with the invariant culture, unlike VisitDay, which uses the NZ
    /// culture.
    /// </summary>
    public static string SurveyWhy(DateTime dueOn) => "Answer it by " + dueOn.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture) + ". It takes a few minutes";

    /// <summary>A survey sent to you; urgent once its closing day has come.</summary>
    private static ToDoListRow FromSurvey(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // A survey with no closing date is treated as closing today, and so is urgent at once.
        var dueOn = (dto.EndsOn ?? today).Date;
        // Urgent from the closing day onward, including every day after it.
        var urgent = dueOn <= today;

        return new ToDoListRow(
            $"survey:{dto.SurveySendId}", Survey,
            0, dto.ServiceName ?? "A survey", string.Empty, [],
            dto.ServiceName ?? "A survey", "A short survey", PaymentWaitingWho,
            dto.SubmittedOn, Stamp(dto.SubmittedOn), SurveyWhy(dueOn), age, AgeLabel(age, urgent),
            urgent, "/to-do-list", null, null, Survey)
        {
            SurveySendId = dto.SurveySendId
        };
    }

    /// <summary>A mail merge with replies waiting to be read. Dated when the run was sent.</summary>
    private static ToDoListRow FromReplies(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age) => new(
        $"replies:{dto.CommsSendId}", Replies,
        0, RepliesLine(dto.CommsReplies, dto.ServiceName!), string.Empty, [],
        dto.ServiceName ?? "Mail merge", "Mail merge",
        "The people you sent it to", dto.SubmittedOn, Stamp(dto.SubmittedOn), "Read what came back, in Sent", age, AgeLabel(age, false),
        false, RepliesRoute(dto.CommsSendId.GetValueOrDefault()), null, null, "Mail merge");

    /// <summary>
    /// One line: the count reads as itself, and the replies are attributed to the letter that produced them, which is
    /// all the tile says about a conversation nobody has to be part of.
    /// </summary>
    public static string RepliesLine(int replies, string letter) => (replies == 1 ? "1 reply" : $"{replies:N0} replies") + " to " + (string.IsNullOrWhiteSpace(letter) ? "your mail merge" : letter.Trim());

    /// <summary>Open on the run, where the replies are rendered; the detail panel is one click further rather than being necessary to read the line.</summary>
    public static string RepliesRoute(int sendId) => "/comms?tab=sent&send=" + sendId;

    /// <summary>Payment information you entered, waiting on a reviewer.</summary>
    private static ToDoListRow FromPaymentWaiting(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // A missing status is read as the enum's zero value.
        var status = dto.PaymentStatus.GetValueOrDefault();

        var state = Raldalio.Core.Funding.PaymentReviewRules.SubmitterState(status);
        var kind = Raldalio.Core.Funding.PaymentReviewRules.SubmitterKind(status, dto.PaymentResubmitted);

        // PaymentWaiting rows stay out of IsWork and IsNew, and they switch on TotalNoteWithSent.
        return new ToDoListRow(
            $"paymentwaiting:{dto.PaymentInformationId}", PaymentWaiting,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            dto.ServiceName ?? "Payment information",
            state is null ? kind : kind + " · " + state,
            PaymentWaitingWho, dto.SubmittedOn, Stamp(dto.SubmittedOn), PaymentWaitingWhy(status), age, AgeLabel(age, false),
            false, PaymentRoute(dto.ClientId, dto.PaymentInformationId))
        {
            PaymentInformationId = dto.PaymentInformationId
        };
    }

    /// <summary>
    /// Why somebody else is waiting: not who, but what that wait is, because all three of these say With a reviewer
    /// on the row and only one of them is a pause.
    /// </summary>
    public static string PaymentWaitingWhy(Raldalio.Core.Enums.PaymentReviewStatus status) => status switch
    {
        Raldalio.Core.Enums.PaymentReviewStatus.Questioned => "With Finance for the GST question. Claims to this payee wait until it is approved",
        Raldalio.Core.Enums.PaymentReviewStatus.AccountChanged => "Claims to this payee are held until the new bank account is verified",
        _ => "Claims to this payee wait until a reviewer approves it"
    };

    /// <summary>A resolution the worker may not have seen: lives on their own surface, dated when it was decided, until they clear it.</summary>
    private static ToDoListRow FromPaymentApproved(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age) => new(
        $"paymentapproved:{dto.PaymentInformationId}", PaymentApproved,
        dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
        dto.ServiceName ?? "Payment information",
        PaymentApprovedSub,
        dto.SubmittedByName is { Length: > 0 } reviewer ? reviewer : "A reviewer",
        dto.SubmittedOn, Stamp(dto.SubmittedOn), PaymentApprovedWhy, age, AgeLabel(age, false),
        false, PaymentRoute(dto.ClientId, dto.PaymentInformationId))
    {
        // Clears relies on this id being set before it offers Clear on an approved payment.
        PaymentInformationId = dto.PaymentInformationId
    };

    /// <summary>
    /// Uses Added, so rows dated by the server through From show that date.
    /// </summary>
    public static string SentLine(ToDoListRow row) => "Sent " + Day(row.Added);

    /// <summary>Quiet rows leave the foot unchanged: they are not work from the list.</summary>
    public static bool Quiet(ToDoListRow row) => row.What == PaymentWaiting;

    /// <summary>Rows shown in the Sent group: the group is the line's place on the page, so formulation here cannot misread it.</summary>
    public static bool SentByReader(ToDoListRow row) => row.What is PaymentWaiting or PaymentReturned or PaymentApproved;

    /// <summary>Rows that ask someone to act, rather than ones that are only being followed.</summary>
    public static bool IsWork(ToDoListRow row) => row.What != PaymentWaiting && row.What != FormFollowed && !EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.Follows(row.What) && !InductionToDoListRows.Follows(row) && !AssessmentToDoListRows.Follows(row);

    /// <summary>The alert's subject: what is owed, on whose goal.</summary>
    public static string AlertPhrase(ToDoListRow row)
    {
        // A Record equal to PlanAlertRecordFallback means the alert named no goal, so the phrase
        // falls back to "'s goal" rather than quoting the fallback word.
        return row.Record is { Length: > 0 } record and not PlanAlertRecordFallback ? $"{row.RecordSub} on {row.Client}'s “{Clip(record)}”" : row.RecordSub + " on " + row.Client + "'s goal";
    }

    /// <summary>The Action pill's tooltip, so the pill says nothing and the "why" names the row instead.</summary>
    /// <summary>A plan alert that names its goal and kind can be dismissed from the list.</summary>
    public static bool Dismisses(ToDoListRow row) => row.What == PlanAlert && row is { AlertObjectiveId: not null, AlertKind: not null };

    public static string DismissName(ToDoListRow row) => "Dismiss: " + AlertPhrase(row);

    /// <summary>The confirming question.</summary>
    public static string DismissBody(ToDoListRow row) => AlertPhrase(row) + " leaves your To do list, and this alert counts again from now. Say why: the reason is recorded.";

    /// <summary>
    /// What to say when the dismiss call threw. <see cref="Raldalio.Client.ExceptionUserMessageExtensions.ToUserMessage"/>'s own
    /// text for an API failure, plus, when the failure means the server may already have dismissed the alert, the advice
    /// to look before acting again: a retry in that state would write a second dismissal over the first and change what
    /// history records, with no threshold crossing to tell anyone about it.
    /// </summary>
    public static string DismissFailure(Exception ex)
    {
        // MayHaveLanded splits the two outcomes. Only a failure that may have reached the server
        // gets the advice to reload before trying again.
        return !ex.MayHaveLanded()
            ? "The alert was not dismissed. " + ex.ToUserMessage()
            : $"The alert may have been dismissed. {ex.ToClause()} Reload the To do list{ex.LookWhen()} to see whether it has gone before you dismiss it again.";
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as: an approved payment with an id, or any
    /// form that FormClears accepts.
    /// </summary>
    public static bool Clears(ToDoListRow row) => row.What == PaymentApproved && row.PaymentInformationId.HasValue || FormClears(row);

    /// <summary>
    /// Whether a form row is done or closed, which is what the Clear action removes, so the button shows exactly when
    /// it would do something rather than relying on the caller to know which kind the row was.
    /// </summary>
    public static bool FormClears(ToDoListRow row) => row.FormRecordId.HasValue && (row.Key.Contains(":done:") || row.Key.Contains(":closed:"));

    /// <summary>Whether a form row is one you are following or one that is done.</summary>
    public static bool FormMine(ToDoListRow row) => row.What == FormFollowed || row.FormRecordId.HasValue && row.Key.Contains(":done:");

    /// <summary>
    /// The lead changes only when a waiting payment is present. Each tail is added at most once, in
    /// a fixed order.
    /// </summary>
    public static string TotalNote(IReadOnlyList<ToDoListRow> rows) =>
        (rows.Any(r => r.What == PaymentWaiting) ? TotalNoteWithSent : "waiting on you")
        + (rows.Any(r => EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.Follows(r.What)) ? TotalNoteSupervisionOn : string.Empty)
        + (rows.Any(AssessmentToDoListRows.Follows) ? ", or an assessment with its reviewer or out for signing" : string.Empty)
        + (rows.Any(r => r.What == FormFollowed) ? TotalNoteFormsFollowed : string.Empty);

    /// <summary>Opens the client's Funding information tab, on the payment line when there is one.</summary>
    public static string PaymentRoute(int clientId, int? paymentId) => paymentId is { } id ? $"/people/{clientId}?tab=funding&open=view:payment:{id}" : $"/people/{clientId}?tab=funding";

    // ---------------------------------------------------------------------
    // Agreements
    // ---------------------------------------------------------------------

    /// <summary>An agreement signed and waiting to be sent to the NASC.</summary>
    private static ToDoListRow FromAgreement(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // A signed agreement waiting to be submitted is never urgent.
        return new ToDoListRow(
            $"agreement:{dto.AgreementDocumentId}", AgreementToSubmit,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team",
            dto.TeamIds, dto.ServiceName ?? "Service agreement",
            dto.AgreementVersion > 1 ? "Amendment" : "New agreement",
            "By the client",
            dto.SubmittedOn, Stamp(dto.SubmittedOn), AgreementWhy,
            age, AgeLabel(age, urgent: false), Urgent: false,
            AgreementRoute(dto.AgreementDocumentId));
    }

    /// <remarks>Awaits the recipient's own signature, and opens on the document itself.</remarks>
    private static ToDoListRow FromAgreementToSign(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        return new ToDoListRow(
            $"agreementtosign:{dto.AgreementDocumentId}", AgreementToSign,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team",
            dto.TeamIds, dto.ServiceName ?? "Service agreement",
            dto.AgreementVersion > 1 ? "Amendment" : "New agreement",
            AgreementToSignWho,
            dto.SubmittedOn, Stamp(dto.SubmittedOn), AgreementToSignWhy,
            age, AgeLabel(age, urgent: false), Urgent: false,
            AgreementToSignRoute(dto.ClientId, dto.ServiceLineId, dto.AgreementDocumentId));
    }

    /// <summary>
    /// The agreements tab expands exactly one subject panel, yet more than one document can wait on a worker
    /// (an amendment slipped in beside the draft being signed): without the document in the route, opening the
    /// later of them would arrive at the earlier, with its button misdirecting.
    /// </summary>
    /// <remarks>Without a line or document the route opens the services tab.</remarks>
    public static string AgreementToSignRoute(int clientId, int? lineId, int? documentId) => lineId is { } line && documentId is { } document
            ? $"/people/{clientId}?tab=services&line={line}&open={AgreementOpenScope}{document}"
            : $"/people/{clientId}?tab=services";

    // ---------------------------------------------------------------------
    // Access and availability
    // ---------------------------------------------------------------------

    /// <summary>An access line is always someone else's ask to open part of a record.</summary>
    private static ToDoListRow FromAccess(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // An AccessDays of 0 is read as open-ended.
        return new ToDoListRow(
            $"access:{dto.AccessRequestId}", AccessRequest,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team",
            dto.TeamIds, dto.ServiceName ?? "Access",
            dto.AccessDays == 0 ? "No end date" : "For " + Raldalio.Core.AccessRequestRules.Label(dto.AccessDays),
            // A position beside the name, when the asker has one.
            dto.AccessAskerPosition is { Length: > 0 } position ? dto.SubmittedByName + " · " + position : dto.SubmittedByName ?? "Not recorded",
            dto.SubmittedOn, Stamp(dto.SubmittedOn), AccessWhy(dto.AccessSubjectKind),
            age, AgeLabel(age, urgent: false), Urgent: false,
            dto.AccessRequestId is { } request ? $"/admin?tab=positions&view=requests&request={request}" : "/admin?tab=positions&view=requests",
            null, null, dto.AccessSubjectKind is { Length: > 0 } kind ? kind : "Staff");
    }

    /// <summary>A worker asking to change their availability.</summary>
    private static ToDoListRow FromAvailability(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // No Record sub is passed, so the second line is empty.
        return new ToDoListRow(
            $"availability:{dto.AvailabilityRequestId}", AvailabilityRequest,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team",
            dto.TeamIds, dto.ServiceName ?? "Availability",
            null, dto.SubmittedByName ?? "Not recorded", dto.SubmittedOn, Stamp(dto.SubmittedOn), AvailabilityWhy,
            age, AgeLabel(age, urgent: false), Urgent: false,
            AvailabilityRoute(dto.ClientId, dto.AvailabilityRequestId), null, null, dto.AccessSubjectKind is { Length: > 0 } asks ? asks : "Staff");
    }

    /// <summary>
    /// A team lead asking another team's lead to take their team while they are away. Urgent within a day of the
    /// ask's last day; filed under <see cref="CoverTile"/>.
    /// </summary>
    private static ToDoListRow FromCoverAsk(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // With no last day, the ask is treated as ending today.
        var ended = dto.EndsOn?.Date ?? today;
        // Urgent when the last day is today or tomorrow, or has already passed. For example, a
        // last day two days away is not urgent.
        var urgent = ended <= today.AddDays(1);

        return new ToDoListRow(
            $"coverask:{dto.LeaveCoverId}", CoverAsk,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "A team",
            dto.TeamIds, "Cover " + (dto.ServiceName ?? "a team"),
            dto.CoverFrom is { } from && dto.CoverTo is { } to ? CoverDates(from, to) : null,
            dto.SubmittedByName ?? "Not recorded", dto.SubmittedOn, Stamp(dto.SubmittedOn), CoverAskWhy(ended, today), age, AgeLabel(age, urgent), urgent, CoverAskRoute,
            null, null, "Staff");
    }

    /// <summary>
    /// A one-day cover shows one date rather than a range.
    /// </summary>
    public static string CoverDates(DateTime from, DateTime to) => from.Date == to.Date
        ? Raldalio.Client.Teams.LeaveCoverBoard.Short(from)
        : Raldalio.Client.Teams.LeaveCoverBoard.Short(from) + " to " + Raldalio.Client.Teams.LeaveCoverBoard.Short(to);

    /// <summary>Why a cover ask is on the list, and how soon to answer it.</summary>
    public static string CoverAskWhy(DateTime lastDay, DateTime today)
    {
        // Today and earlier share the lapse wording. Tomorrow gets its own wording, and anything
        // later names the day.
        return lastDay.Date <= today.Date ? "Asked you to cover their team. Answer today, or the ask lapses"
            : lastDay.Date == today.Date.AddDays(1) ? "Asked you to cover their team. Answer by tomorrow" : "Asked you to cover their team. Answer by " + Raldalio.Client.Teams.LeaveCoverBoard.Day(lastDay);
    }

    public static string AvailabilityRoute(int personId, int? requestId) => $"/appointments?availability={personId}" + $"{(requestId.HasValue ? $"&request={requestId.Value}" : "")}";

    /// <summary>A probation ending with no decision recorded.</summary>
    private static ToDoListRow FromStaffReview(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // A missing count is read as 0, which is the "ends today" wording.
        var daysLeft = dto.StaffReviewDaysLeft ?? 0;
        var endsOn = dto.StaffReviewProbationEndsOn is { } ends ? Day(ends) : null;

        // Probation when it is one, so the tile, the row's subject and its owner's line all name the same thing.
        var term = dto.StaffReviewPeriodTerm ?? Raldalio.Core.StaffReviews.StaffPeriodWords.Seed;
        string Worded(string text) => Raldalio.Core.StaffReviews.StaffPeriodWords.Apply(text, term);

        return new ToDoListRow(
            $"staffreview:{dto.StaffReviewId}", FinalProbationReview,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team",
            dto.TeamIds, Worded(dto.StaffReviewName ?? FinalProbationReview),
            endsOn is null ? null : Worded(daysLeft < 0 ? "Probation ended " + endsOn : "Probation ends " + endsOn),
            dto.SubmittedByName is { Length: > 0 } their ? their : "No manager",
            dto.SubmittedOn, "Manager", Worded(StaffReviewWhy(daysLeft)),
            // Due is the row's sort key, so a past one must stay at the top the way an overdue date once did, but
            // its word does not say it twice.
            daysLeft >= 0 ? 0 : age, daysLeft < 0 ? AgeLabel(age, urgent: true) : CountDown(daysLeft) + " · urgent", Urgent: true,
            $"/people/{dto.ClientId}/reviews/{dto.StaffReviewId}?from=to-do-list", null, null, "Staff");
    }

    // ---------------------------------------------------------------------
    // Service authorisations
    // ---------------------------------------------------------------------

    /// <summary>A service authorisation running out, or a handover waiting on its successor line.</summary>
    private static ToDoListRow FromAuthorisation(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // No end date reads as 0 days left, which is both urgent and "Runs out today".
        var daysLeft = dto.EndsOn is { } endsOn ? (endsOn.Date - today).Days : 0;
        // Urgent within 7 days and at any point after running out. For example, 8 days left is not
        // urgent.
        var urgent = daysLeft <= AuthorisationUrgentWithinDays;

        return new ToDoListRow(
            $"authorisation:{dto.ServiceLineId}", Authorisation,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            dto.ServiceName ?? ServiceLineWho,
            dto.EndsOn is { } ends ? (daysLeft < 0 ? "Ended " : "Ends ") + Day(ends) : null,
            ServiceLineWho, dto.SubmittedOn, string.Empty,
            dto.Handover is { } handover ? HandoverWhy(dto.EndsOn, daysLeft, handover, today) : AuthorisationWhy(daysLeft),
            daysLeft >= 0 ? 0 : age, daysLeft < 0 ? AgeLabel(age, urgent) : CountDown(daysLeft) + (urgent ? " · urgent" : ""),
            urgent, dto.ServiceLineId is { } line ? $"/people/{dto.ClientId}?tab=services&line={line}" : $"/people/{dto.ClientId}?tab=services");
    }

    public static string AuthorisationWhy(int daysLeft) => daysLeft switch
    {
        < -1 => $"Ran out {-daysLeft} days ago and nothing later is loaded, so the line cannot be claimed against",
        -1 => "Ran out yesterday and nothing later is loaded, so the line cannot be claimed against",
        0 => "Runs out today · load the next one from the NASC",
        1 => "Runs out tomorrow · load the next one from the NASC",
        _ => $"Runs out in {daysLeft} days · load the next one from the NASC"
    };

    /// <summary>Where a handover stands: when the line runs out, its authorisation, its agreement and its exit.</summary>
    public static string HandoverWhy(DateTime? endsOn, int daysLeft, Raldalio.Application.DTOs.Manager.ToDoListHandoverDto handover, DateTime today)
    {
        var parts = new List<string>();

        if (endsOn is { } ends) parts.Add((daysLeft < 0 ? "Ran out" : "Runs out") + " " + Day(ends));
        // The service authorisation part is left out when HandoverSa has nothing to say.
        if (HandoverSa(handover, today) is { } sa) parts.Add(sa);

        // The agreement part is always present, even if only as "No agreement sent".
        parts.Add(HandoverAgreement(handover));

        // A waiting exit takes the place of the transfer line. The two never appear together.
        if (handover.ExitWaiting) parts.Add("Exit waiting for approval");
        else if (handover.SaIsSuccessor) parts.Add("Ready to transfer to " + handover.SuccessorName + " with End service");

        return string.Join(" · ", parts);
    }

    private static string? HandoverSa(Raldalio.Application.DTOs.Manager.ToDoListHandoverDto h, DateTime today)
    {
        var received = h.SaReceivedOn is { } on ? " received " + Day(on) : " received";
        var runs = h.SaEndsOn is { } saEnds ? ", " + (saEnds.Date < today ? "ran" : "runs") + " to " + Day(saEnds) : string.Empty;

        // A successor's own authorisation wins over every other case below.
        if (h.SaIsSuccessor) return h.SuccessorName + " service authorisation" + received + runs;

        if (h.TransferIsOptional && !h.HasSuccessorLine)
        {
            // When the exit is already waiting there is nothing to load, so only the other
            // service's authorisation, if there is one, is reported.
            var load = h.ExitWaiting ? null : "Load the next service authorisation from the NASC";
            var other = h.SaServiceName is { Length: > 0 } service ? service + " service authorisation" + received + runs : null;

            // Either part alone is returned as it is, and both are joined with " · ". The result
            // is null when neither exists.
            return load is not null && other is not null ? load + " · " + other : load ?? other;
        }

        if (h.SaServiceName is { Length: > 0 } otherService) return $"No {h.SuccessorName} service authorisation, but one for {otherService}{received}{runs}";

        return h.HasSuccessorLine
            ? h.SuccessorName + " line is waiting on its service authorisation"
            : "No service authorisation received for " + h.SuccessorName + " or any other service";
    }

    private static string HandoverAgreement(Raldalio.Application.DTOs.Manager.ToDoListHandoverDto h)
    {
        // A sent date outranks the document status.
        if (h.AgreementSentOn is { } sent) return "Agreement sent to the NASC " + Stamp(sent);

        return h.AgreementStatus switch
        {
            Raldalio.Core.Enums.SaDocumentStatus.Signed => "Agreement signed, not sent to the NASC",
            Raldalio.Core.Enums.SaDocumentStatus.AwaitingSignature => "Agreement out for signing, not sent to the NASC",
            Raldalio.Core.Enums.SaDocumentStatus.Draft => "Agreement in draft, not sent to the NASC",
            _ => "No agreement sent to the NASC"
        };
    }

    public static string AssessmentDueWhy(bool overdue, int daysPast, string services)
    {
        // daysPast of 0 or less still reads as past the deadline when overdue is true.
        var lead = overdue
            ? (daysPast switch
            {
                <= 0 => "Past the assessment deadline",
                1 => "1 day past the assessment deadline",
                _ => $"{daysPast} days past the assessment deadline"
            }) + ", so the service agreement is waiting"
            : "Due within the fortnight · the assessment comes before the service agreement";

        // The services tail is added only when non-empty.
        return services is { Length: > 0 } ? lead + " · " + services : lead;
    }

    // ---------------------------------------------------------------------
    // Staff reviews
    // ---------------------------------------------------------------------

    /// <summary>A staff review due from the schedule, for their manager.</summary>
    private static ToDoListRow FromReviewDue(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // No due date reads as 0, "Due today", and is not overdue.
        var daysLeft = dto.StaffReviewDueOn is { } dueOn ? (dueOn.Date - today).Days : 0;
        var overdue = daysLeft < 0;

        return new ToDoListRow(
            $"reviewdue:{dto.StaffReviewId}", StaffReviewDue,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            Raldalio.Core.StaffReviews.StaffPeriodWords.Apply(dto.StaffReviewName ?? StaffReviewDue, dto.StaffReviewPeriodTerm ?? Raldalio.Core.StaffReviews.StaffPeriodWords.Seed),
            dto.StaffReviewDueOn is { } due ? (overdue ? "Was due " : "Due ") + Day(due) : null,
            "From the review schedule", dto.SubmittedOn, string.Empty, ReviewDueWhy(daysLeft),
            overdue ? age : 0, overdue ? AgeLabel(age, true) : CountDown(daysLeft), overdue,
            $"/people/{dto.ClientId}/reviews/{dto.StaffReviewId}?from=to-do-list", null, null, "Staff");
    }

    /// <summary>A staff review on its way: to approve, returned with changes, or approved and ready to meet over.</summary>
    private static ToDoListRow FromReviewPath(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // The first word of the name is used for the meeting wording. An empty name falls back to
        // the whole name.
        var first = dto.ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? dto.ClientName;
        var by = dto.SubmittedByName is { Length: > 0 } name ? name : null;

        var (what, why, who) = dto.Kind switch
        {
            "reviewapprove" => (StaffReviewToApprove, "Approve it, or return it with what needs to change", by ?? "The manager"),
            "reviewreturned" => (StaffReviewReturned, dto.FormNote is { Length: > 0 } note ? "Returned for changes · " + Clip(note) : "Returned for changes · make them, then send it back", by ?? "The reviewer"),
            _ => (StaffReviewApproved, $"Meet {first} · go over it, {first} adds their comments, then you both sign", by ?? "The reviewer")
        };

        // Seven days or more waiting makes it urgent, except for the meeting step, which is never
        // urgent.
        var urgent = age >= 7 && dto.Kind != "reviewmeet";

        return new ToDoListRow(
            $"{dto.Kind}:{dto.StaffReviewId}", what,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            dto.StaffReviewName ?? StaffReviewDue,
            dto.StaffReviewDueOn is { } due ? "Due " + Day(due) : null,
            who, dto.SubmittedOn, Stamp(dto.SubmittedOn), why, age, AgeLabel(age, urgent), urgent,
            $"/people/{dto.ClientId}/reviews/{dto.StaffReviewId}?from=to-do-list", null, null, "Staff");
    }

    private static string Clip(string note)
    {
        var flat = note.ReplaceLineEndings(" ").Trim();

        // Notes longer than 120 characters are cut to 119 plus an ellipsis, so the result is at
        // most 120. For example, a 300-character note becomes 120.
        return flat.Length > 120 ? flat[..119] + "…" : flat;
    }

    public static string ReviewDueWhy(int daysLeft) => daysLeft switch
    {
        < -1 => $"Overdue by {-daysLeft} days · you are their manager",
        -1 => "Overdue by 1 day · you are their manager",
        0 => "Due today · you are their manager",
        1 => "Due tomorrow · you are their manager",
        _ => $"Due in {daysLeft} days · you are their manager"
    };

    // ---------------------------------------------------------------------
    // The list
    // ---------------------------------------------------------------------

    /// <summary>
    /// Every row: new permissions from one release day share a line, missing records share one line, and rows whose
    /// closing time has passed are left out.
    /// </summary>
    public static List<ToDoListRow> All(IEnumerable<Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto> dtos, DateTime today, DateTime? now = null)
    {
        var list = dtos.ToList();
        // Missing records and batchable permissions are held back here. They are added below as
        // shared lines.
        var rows = list.Where(d => d.Kind != "missing" && !IsBatchedPermission(d)).Select(d => From(d, today)).ToList();

        // Batches group by the date part of SubmittedOn and are added oldest first. A release with
        // a single key becomes an ordinary permission row.
        foreach (var release in list.Where(IsBatchedPermission).GroupBy(d => d.SubmittedOn.Date).OrderBy(g => g.Key))
        {
            rows.Add(release.Count() == 1 ? From(release.First(), today) : FromPermissionBatch([.. release], today));
        }

        var missing = list.Where(d => d.Kind == "missing").ToList();
        // All missing people collapse into one row keyed "missing". No row appears when none are
        // missing.
        if (missing.Count > 0) rows.Add(FromMissing(missing));

        // Callers can pass a fixed now, so the expiry cut is testable. Otherwise NZ now is used.
        var at = now ?? Raldalio.Core.Time.NzClock.Now;
        // The expiry filter runs after every row is built, so batched and missing rows go through
        // it too.
        rows.RemoveAll(r => !Live(r, at));

        return rows;
    }

    /// <summary>
    /// A permission whose sync failed is never batched. It goes through From and becomes the sync
    /// row.
    /// </summary>
    private static bool IsBatchedPermission(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto d) => d.Kind == "permission" && !d.PermissionSyncFailed;

    /// <summary>The new permissions of one release, as one line.</summary>
    public static ToDoListRow FromPermissionBatch(IReadOnlyList<Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto> keys, DateTime today)
    {
        // The batch is dated by its earliest key, converted to NZ time.
        var first = keys.Min(k => k.SubmittedOn);
        var added = Raldalio.Core.Time.NzClock.ToNz(first);
        var age = Math.Max(0, (today.Date - added.Date).Days);
        // Service names are de-duplicated without regard to case, and blanks are dropped.
        var services = keys.Select(k => k.ServiceName).Where(s => s is { Length: > 0 }).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        return new ToDoListRow(
            $"permission:release:{first:yyyy-MM-dd}", NewPermission,
            0, $"{keys.Count} new permissions", string.Empty, [],
            string.Join(", ", keys.Select(k => k.ClientName)), null, "Raldalio",
            added, Stamp(added), "Choose which positions hold each one", age, AgeLabel(age, false),
            false, PermissionsNewRoute, null, null,
            services.Count == 0 ? "Permission" : "Permission · " + string.Join(", ", services),
            [.. keys.Select(k => new ToDoListPermissionKey(k.PermissionKey ?? string.Empty, k.ClientName))]);
    }

    /// <summary>The tile a row's kind is counted under.</summary>
    public static string TileOf(string what) => what switch
    {
        CheckIn or CheckOut or MissedCheckIn or NoCheckOut => VisitsTile,
        FinalProbationReview => "Probation",
        Review => "Plan reviews",
        ServiceExit => "Exits",
        Credential => "Credentials",
        NewPermission => "Permissions",
        Form => "Forms",
        FormAction => "Form actions",
        FormFollowed => FollowingTile,
        StaffReviewDue or StaffReviewToApprove or StaffReviewReturned or StaffReviewApproved => "Staff reviews",
        _ when InductionToDoListRows.Whats.Contains(what) => "Inductions",
        "Offboarding" => "Offboarding",
        AgreementToSubmit or AgreementToSign => "Agreements",
        _ when OwnInvoiceToDoListRows.IsWhat(what) => "Invoices",
        Authorisation => "Service authorisations",
        PaymentReturned or PaymentApproved or PaymentWaiting => "Payment information",
        JournalReturned => "Journals",
        "Plan assessment" => "Assessments",
        PlanAlert => "Plan alerts",
        AccessRequest => "Access requests",
        "Pharmacy account request" => "Pharmacy accounts",
        AvailabilityRequest => "Availability",
        CoverAsk => CoverTile,
        "Public holiday cover" => "Public holidays",
        "Hours over the pool" => "Residential hours",
        "Minutes to read" or "Meeting action" or "Item proposed" => "Meetings",
        "Shifts to approve" => "Shifts to approve",
        MissingRecords => MissingRecords,
        Survey => "Surveys",
        _ when EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.IsWhat(what) => "Supervisions",
        _ when UrgentToDoListRows.IsWhat(what) => "Urgent",
        _ when FeedbackToDoListRows.IsWhat(what) => "Client feedback",
        _ => what
    };

    /// <summary>
    /// The single-row word applies only at a count of exactly 1, and only for tiles listed in
    /// TileOfOne.
    /// </summary>
    public static string TileLabel(string tile, int count) => count == 1 && TileOfOne.TryGetValue(tile, out var one) ? one : tile;

    /// <summary>A tile name as it was once stored, in today's words.</summary>
    public static string StoredTile(string stored) => stored switch
    {
        "Reviews" => "Plan reviews",
        "Assessments due" => "Assessments",
        "Authorisations" => "Service authorisations",
        "Your visits" => VisitsTile,
        _ => stored ?? string.Empty
    };

    /// <summary>The line under each tile, and under All the count that is new since the last visit.</summary>
    public static Dictionary<string, string> TileSubs(IReadOnlyList<ToDoListRow> rows, DateTime? since)
    {
        var subs = new Dictionary<string, string>(StringComparer.Ordinal);

        if (since is { } visit)
        {
            // Freshness is counted over all rows, before grouping by tile.
            var fresh = rows.Count(r => IsNew(r, visit));
            var day = Raldalio.Core.Time.NzClock.ToNz(visit).ToString("d MMM", Raldalio.Core.NzCulture.Nz);
            subs["_all"] = fresh > 0 ? $"{fresh} new since {day}" : "Nothing new since " + day;
        }

        foreach (var tile in rows.GroupBy(r => TileOf(r.What)))
        {
            var members = tile.ToList();
            var urgent = members.Count(r => r.Urgent);
            // Only dated rows give an oldest age, and an empty set reads as 0.
            var oldest = members.Where(r => r.Dated).Select(r => r.AgeDays).DefaultIfEmpty(0).Max();

            subs[tile.Key] = tile.Key switch
            {
                "Permissions" => $"{members.Sum(r => r.Keys?.Count ?? (r.Key == "permission:sync" ? 0 : 1))} to decide",
                MissingRecords => MissingPeopleSub(members),
                "Payment information" => PaymentTileSub(members),
                _ when urgent > 0 => $"{urgent} urgent",
                _ when oldest > 0 => oldest == 1 ? "Oldest 1 day" : $"Oldest {oldest} days",
                _ => "None overdue"
            };
        }

        return subs;
    }

    private static string PaymentTileSub(IReadOnlyList<ToDoListRow> rows)
    {
        var counts = new (int Count, string Word)[]
        {
            (rows.Count(r => r.What == PaymentReturned), "returned"),
            (rows.Count(r => r.What == PaymentApproved), "approved"),
            (rows.Count(r => r.What == PaymentWaiting), "with a reviewer")
        };

        // Only non-zero counts are shown. For example, 1 returned and 2 waiting read "1 returned ·
        // 2 with a reviewer".
        return string.Join(" · ", counts.Where(p => p.Count > 0).Select(p => $"{p.Count} {p.Word}"));
    }

    private static string MissingPeopleSub(IReadOnlyList<ToDoListRow> rows)
    {
        // All builds only one missing row. A ClientId of 0 there means several people, and Client
        // already reads "N people".
        var row = rows[0];

        return row.ClientId == 0 ? row.Client : "1 person";
    }

    /// <summary>Whether a row arrived after the last visit.</summary>
    public static bool IsNew(ToDoListRow row, DateTime lastVisitUtc) =>
        row.Dated && !Quiet(row) && AssessmentToDoListRows.Arrives(row) && row.Added.Date > Raldalio.Core.Time.NzClock.FromUtc(lastVisitUtc).Date;

    public static IEnumerable<ToDoListRow> InOrder(IEnumerable<ToDoListRow> rows, string order)
    {
        // LINQ ordering is stable. Supervisions happening now come first, then dated rows, and the
        // incoming order is kept within each.
        var byNow = rows
            .OrderBy(r => EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.IsNow(r.What) ? 0 : 1)
            .ThenBy(r => r.Dated ? 0 : 1);

        // Only the "urgent" order adds urgency and Since on top. Other orders leave the rest to
        // the grid's sort.
        return ToDoListSettingsRules.OrderOf(order) == "urgent"
            ? byNow.ThenBy(r => r.Urgent ? 0 : 1).ThenBy(r => r.Since)
            : byNow;
    }

    public static bool AtTheTop(ToDoListRow row) => EvtaRel.UI.Appointments.Supervision.SupervisionToDoListRows.IsNow(row.What) || SentByReader(row) || Pinned(row);

    public static bool Pinned(ToDoListRow row) => row.What == FinalProbationReview;

    public static EvtaRel.UI.Components.GridSort? SortFor(string order) => ToDoListSettingsRules.OrderOf(order) switch
    {
        "longest" => new EvtaRel.UI.Components.GridSort("age", false),
        "newest" => new EvtaRel.UI.Components.GridSort("age", true),
        _ => null
    };

    /// <summary>
    /// A sort on any key other than age gives null.
    /// </summary>
    public static string? OrderFor(EvtaRel.UI.Components.GridSort? sort) =>
        sort is null ? "urgent"
        : sort.Key == "age" ? (sort.Descending ? "newest" : "longest")
        : null;

    public static string ArrivalLine(ToDoListRow row) => row.Keys is { } keys ? $"Raldalio added {keys.Count} new permissions" : row.Record + " · " + row.Client;

    public static string ArrivalSubject(ToDoListRow row)
    {
        if (row.Keys is not null) return "Choose which positions hold each one";
        if (IsVisit(row)) return row.What;

        // The source is left off for system, service-line and record sources. A leading "From " is
        // dropped, so "From their plan" reads "from their plan".
        return row.Who is { Length: > 0 } who && who != "Raldalio" && who != ServiceLineWho && !who.StartsWith("From their record", StringComparison.Ordinal)
            ? row.What + " · from " + (who.StartsWith("From ", StringComparison.Ordinal) ? who[5..] : who)
            : row.What;
    }

    /// <summary>
    /// The first arrival is shown, so the count is one less. For example, 4 arrivals read "3 more".
    /// </summary>
    public static string ArrivalMore(int arrivals) => $"{arrivals - 1} more";

    public static string? AboutSub(ToDoListRow row) =>
        row.Members is { } members ? ToDoListQueues.NextLine(members)
        : row.What == NewPermission ? row.AboutKind
        : null;

    public static string? AddedLine(ToDoListRow row) => row.Dated ? "Added " + Stamp(row.Added) : null;

    // ---------------------------------------------------------------------
    // Missing records
    // ---------------------------------------------------------------------

    /// <summary>Everyone missing a required record, as one line, the fields most often missing named first.</summary>
    public static ToDoListRow FromMissing(IReadOnlyList<Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto> people)
    {
        // With a single person the row is about that person. Otherwise it is about the group.
        var one = people.Count == 1 ? people[0] : null;
        var staff = people.Count(p => p.MissingSubjectKind == "Staff");
        // Anyone not marked "Staff" is counted as a client.
        var clients = people.Count - staff;

        // Each person's fields are de-duplicated first, so a count is of people, not entries. Ties
        // are ordered by name so the wording does not shift.
        var byItem = people
            .SelectMany(p => p.MissingItems.Distinct(StringComparer.OrdinalIgnoreCase))
            .GroupBy(i => i, StringComparer.OrdinalIgnoreCase)
            .Select(g => (Item: g.Key, Count: g.Count()))
            .OrderByDescending(g => g.Count)
            .ThenBy(g => g.Item, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return new ToDoListRow(
            "missing", MissingRecords,
            one?.ClientId ?? 0, one?.ClientName ?? $"{people.Count} people",
            one is null ? "Across teams" : one.PrimaryTeamName ?? "No primary team",
            people.SelectMany(p => p.TeamIds).Distinct().ToArray(),
            byItem.Count == 1 ? byItem[0].Item : $"{byItem.Count} required records",
            MissingRecordSub(byItem, one is null),
            one is null ? "From their records" : "From their record",
            people.Min(p => p.SubmittedOn), string.Empty, MissingWhy(people.Count, MissingAbout(staff, clients)),
            0, "Not dated", false, MissingRoute,
            null, null, MissingAbout(staff, clients), null, false);
    }

    public static string MissingAbout(int staff, int clients) => (staff, clients) switch
    {
        (0, 1) => "Client",
        (0, _) => $"{clients} clients",
        (1, 0) => "Staff",
        (_, 0) => $"{staff} staff",
        _ => $"{staff} staff · {clients} {(clients == 1 ? "client" : "clients")}"
    };

    public static string? MissingRecordSub(IReadOnlyList<(string, int)> byItem, bool counted)
    {
        // With one field or none, the subject already names everything, so there is no sub line.
        if (byItem.Count <= 1) return null;

        // Counts follow the names only when the row covers several people.
        var named = byItem.Take(MissingItemsNamed).Select(i => counted ? $"{i.Item1} {i.Item2}" : i.Item1);
        // For example, 5 fields name the top 3 and add " and 2 more".
        var more = byItem.Count - MissingItemsNamed;

        return string.Join(", ", named) + (more > 0 ? $" and {more} more" : string.Empty);
    }

    public static string MissingWhy(int people, string who) => people == 1
        ? "Required, and never recorded · " + who + " · the Missing tab lists each field"
        : "Required, and never recorded · " + who + " · the Missing tab lists each person";

    private static string CountDown(int days) => days switch
    {
        0 => "Today",
        1 => "In 1 day",
        _ => $"In {days} days"
    };

    public static string StaffReviewWhy(int daysLeft) => daysLeft switch
    {
        < -1 => $"The probation ended {-daysLeft} days ago with no decision recorded",
        -1 => "The probation ended yesterday with no decision recorded",
        0 => "The probation ends today and the decision is not recorded",
        1 => "The probation ends tomorrow and the decision is not recorded",
        _ => $"The probation ends in {daysLeft} days and the decision is not recorded"
    };

    // ---------------------------------------------------------------------
    // Credentials
    // ---------------------------------------------------------------------

    /// <summary>A credential that is expiring, expired or whose check failed; urgency comes from the credential's own state.</summary>
    private static ToDoListRow FromCredential(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // A missing state is treated as expiring.
        var state = dto.CredentialState ?? "expiring";
        var daysLeft = dto.CredentialDaysLeft;
        var urgent = CredentialUrgent(state, daysLeft, age);

        // An expiring credential with a day count shows a countdown. An expired one that is no
        // longer urgent shows its age plus "overdue".
        var label = state == "expiring" && daysLeft is { } left ? CountDown(left) + (urgent ? " · urgent" : "")
            : state == "expired" && !urgent ? AgeLabel(age, false) + " · " + Overdue
            : AgeLabel(age, urgent);

        var group = state switch
        {
            "expired" => "Credentials expired",
            "expiring" => "Credentials expiring",
            _ => null
        };

        return new ToDoListRow(
            $"credential:{dto.ClientId}:{dto.CredentialKey}", Credential,
            dto.ClientId, dto.ClientName, dto.PrimaryTeamName ?? "No primary team", dto.TeamIds,
            dto.CredentialKey == VisaKey ? "Immigration status" : dto.ServiceName ?? Credential,
            CredentialRecordSub(state, dto.CredentialKey, dto.CredentialExpires, dto.CredentialCaption, dto.CredentialDetail),
            "From their record", dto.SubmittedOn, string.Empty, CredentialWhy(state, daysLeft, dto.SubmittedByName),
            state == "expiring" ? 0 : age, label, urgent, $"/people/{dto.ClientId}?tab=hr",
            null, null, "Staff", null, true, null, null, null, null, null, null, null, null, null, null, group, dto.CredentialExpires);
    }

    /// <summary>A failed check is always urgent; an expired credential while it is recent; an expiring one within the week.</summary>
    public static bool CredentialUrgent(string state, int? daysLeft, int age) => state switch
    {
        "failed" => true,
        "expired" => (daysLeft is { } left and < 0 ? -left : age) <= CredentialRecentDays,
        _ => daysLeft is { } days && days <= CredentialUrgentWithinDays
    };

    // ---------------------------------------------------------------------
    // New permissions
    // ---------------------------------------------------------------------

    /// <summary>One new permission, or the sync row when the release has not gone in.</summary>
    private static ToDoListRow FromPermission(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        // A failed sync replaces the permission line entirely.
        if (dto.PermissionSyncFailed) return FromPermissionSync(dto, age);

        return new ToDoListRow(
            "permission:" + dto.PermissionKey, NewPermission,
            0, dto.ClientName, string.Empty, [], PermissionRecord(dto.PermissionHolderPositions, dto.PermissionBandDefaults), null,
            "Raldalio", Raldalio.Core.Time.NzClock.ToNz(dto.SubmittedOn), Stamp(Raldalio.Core.Time.NzClock.ToNz(dto.SubmittedOn)), PermissionWhy(dto.PermissionLine, dto.PermissionHolderPositions + dto.PermissionBandDefaults),
            age, AgeLabel(age, urgent: false), Urgent: false,
            PermissionRoute(dto.PermissionKey ?? string.Empty))
        {
            AboutKind = dto.ServiceName is { Length: > 0 } service ? "Permission · " + service : "Permission"
        };
    }

    private static ToDoListRow FromPermissionSync(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        return new ToDoListRow(
            "permission:sync", NewPermission,
            0, dto.ClientName, string.Empty, [], PermissionSyncRecord, null,
            "Raldalio", Raldalio.Core.Time.NzClock.ToNz(dto.SubmittedOn), Stamp(Raldalio.Core.Time.NzClock.ToNz(dto.SubmittedOn)), PermissionSyncWhy(dto.PermissionLine),
            age, AgeLabel(age, urgent: true), Urgent: true,
            "/admin?tab=positions")
        {
            AboutKind = "Permissions"
        };
    }

    /// <summary>What an administrator is being told when the upgrade has not gone in, with the server's message when it sent one.</summary>
    public static string PermissionSyncWhy(string? reason) =>
        "Positions below administrator are refused the work this release moved onto new permissions until it succeeds. Raldalio tries again every few minutes, and opening Positions tries too. Tell ValraNix if this stays"
        + (reason is { Length: > 0 } said ? ". The server said: " + said.TrimEnd('.') : string.Empty);

    /// <summary>
    /// The line under the title: how many positions hold the permission and how many bands' defaults it is in, or
    /// that only administrators hold it.
    /// </summary>
    public static string PermissionRecord(int holderPositions, int bands = 0)
    {
        // For example, (0, 0) reads "Held by administrators only", (1, 2) reads "Held by 1
        // position and in the defaults of 2 bands", and 1500 positions read "1,500 positions"
        // under the current culture.
        var positions = holderPositions <= 0 ? (string?)null : holderPositions == 1 ? "1 position" : $"{holderPositions:N0} positions";
        var defaults = bands <= 0 ? (string?)null : bands == 1 ? "the defaults of 1 band" : $"the defaults of {bands:N0} bands";

        return (positions, defaults) switch
        {
            (null, null) => "Held by administrators only",
            (null, _) => "In " + defaults,
            (_, null) => "Held by " + positions,
            _ => "Held by " + positions + " and in " + defaults,
        };
    }

    /// <summary>
    /// What an administrator is being asked to do about a new permission: check the positions already holding it, or
    /// choose which positions can do what the permission's line says.
    /// </summary>
    public static string PermissionWhy(string? line, int holderPositions = 0)
    {
        var lead = holderPositions > 0 ? "Check which positions should " : "Choose which positions can ";

        // A one-character line is not treated as a sentence and falls through to the generic
        // wording.
        return line is { Length: > 1 } sentence ? lead + AsInfinitive(sentence.TrimEnd('.'))
            : holderPositions > 0 ? "Check which positions should hold it"
            : "Choose which positions hold it";
    }

    /// <summary>The line with its first word as an infinitive, or with its first letter lowered when that word is not a verb.</summary>
    public static string AsInfinitive(string line)
    {
        if (line.Length == 0) return line;

        var boundary = line.IndexOf(' ');
        var word = boundary < 0 ? line : line[..boundary];
        var rest = boundary < 0 ? "" : line[boundary..];

        // A first word that is not a verb keeps its spelling, with only the first letter lowered.
        return BaseVerb(word) is { } verb ? verb + rest : char.ToLowerInvariant(line[0]) + line[1..];
    }

    /// <summary>The base form of a capitalised third-person word, or null when it is not one.</summary>
    public static string? BaseVerb(string word)
    {
        // Only words that start a sentence.
        if (word.Length < 3 || !char.IsUpper(word[0]) || !word.All(char.IsLetter)) return null;

        // For example, "Applies" becomes "apply", "Pushes" becomes "push" and "Creates" becomes
        // "create".
        var w = word.ToLowerInvariant();

        // Irregular words.
        if (w is "has") return "have";
        if (w is "does") return "do";
        if (w is "goes") return "go";
        if (w is "is") return "be";

        // Only the regular third person endings.
        if (!w.EndsWith('s') || w.EndsWith("ss", StringComparison.Ordinal) || w.EndsWith("us", StringComparison.Ordinal)) return null;

        // The length test keeps "Lies" out of the "ies" rule, so it becomes "lie" below.
        if (w.EndsWith("ies", StringComparison.Ordinal) && w.Length > 4) return w[..^3] + "y";
        if (w.EndsWith("sses", StringComparison.Ordinal) || w.EndsWith("shes", StringComparison.Ordinal) || w.EndsWith("ches", StringComparison.Ordinal) || w.EndsWith("xes", StringComparison.Ordinal) || w.EndsWith("zzes", StringComparison.Ordinal)) return w[..^2];

        return w[..^1];
    }

    public static string PermissionRoute(string key) => PermissionsNewRoute + "&key=" + Uri.EscapeDataString(key);

    /// <summary>The line under a credential's name: the failed check, or the expiry date.</summary>
    public static string CredentialRecordSub(string state, string? key, DateTime? expires, string? caption, string? detail)
    {
        if (state == "failed")
        {
            // 8 is the length of "Checked ". For example, "Checked 3 May" becomes "Failed ·
            // checked 3 May". Any other caption follows "Failed" with its first letter lowered.
            return caption is { } checked_ && checked_.StartsWith("Checked ", StringComparison.Ordinal) ? "Failed · checked " + checked_[8..] : "Failed" + (caption is { Length: > 0 } stepped ? " · " + char.ToLowerInvariant(stepped[0]) + stepped[1..] : "");
        }

        if (expires is not { } date) return caption!;

        var words = (state == "expired" ? "expired " : "expires ") + Day(date);

        // A visa leads with its detail, or "Visa". Other credentials get the date words
        // capitalised, for example "Expires 9 Jun".
        return key == VisaKey ? (detail ?? "Visa") + " · " + words : char.ToUpperInvariant(words[0]) + words[1..];
    }

    /// <summary>Why a credential is on the list, with the leader named when the server sent one.</summary>
    public static string CredentialWhy(string state, int? daysLeft, string? leader)
    {
        var headline = state switch
        {
            "failed" => "Check came back failed",
            "expired" => daysLeft is { } ago and < 0 ? $"Expired {-ago} {(ago == -1 ? "day" : "days")} ago" : "Expired",
            _ => daysLeft switch
            {
                null => "Expiring",
                0 => "Expires today",
                1 => "Expires tomorrow",
                { } days => $"Expires in {days} days"
            }
        };

        return headline + ", and it is required for their work" + (leader is { Length: > 0 } named ? " · led by " + named : "");
    }

    public static string AccessWhy(string? subjectKind) => subjectKind == "Client" ? "Asks to open part of a client's record" : "Asks to open part of a staff record";

    public static string AgreementRoute(int? documentId) => documentId is { } document ? $"/agreements?tab=submit&doc={document}" : "/agreements?tab=submit";

    public static string ReviewWhy(DateTime? returnedOn, bool pastDeadline, string? inReviewBy = null, DateTime? inReviewSince = null)
    {
        // Being in review outranks a return, and a return outranks a plain submission.
        var why = inReviewBy is { Length: > 0 } reviewer
            ? "In review with " + reviewer + (inReviewSince is { } since ? " since " + Stamp(since) : "")
            : returnedOn is { } returned
            ? "Resubmitted after it was returned on " + Stamp(returned)
            : "Submitted for sign-off";

        return why + (pastDeadline ? " · past the assessment deadline, so the service agreement is waiting" : "");
    }

    /// <summary>Where an exit's line goes: the exit document on its service line, or the client's services tab.</summary>
    public static string ExitRoute(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto? dto)
    {
        return dto?.ExitDocumentId is { } document && dto.ServiceLineId is { } line
            ? $"/people/{dto.ClientId}?tab=services&line={line}&open=view:authorisation:{document}"
            : $"/people/{dto!.ClientId}?tab=services";
    }

    public static string ExitWhy(bool letterSent, int? endsInDays, bool addedInError = false)
    {
        // An exit added in error takes its own wording before any day count.
        if (addedInError) return "Line added in error, so nothing goes to the NASC — waiting on your approval";

        return endsInDays switch
        {
            < 0 => "Exit submitted — the service has already ended",
            0 => "Exit submitted — the last day of service is today",
            1 => "Exit submitted — the last day of service is tomorrow",
            { } days and <= 7 => $"Exit submitted — the last day of service is in {days} days",
            _ => "Exit submitted — yours to approve, with the exit letter"
        };
    }

    public static string NoticeWhy(DateTime? received) => received is { } date ? "NASC cancellation received " + date.ToString("d MMM", Raldalio.Core.NzCulture.Nz) + " — ready for exit" : "NASC cancellation loaded — ready for exit";

    /// <summary>A form's four lines: what its movement is, what is on it, who it is for and whether that time has come.</summary>
    private static ToDoListRow FromForm(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto, int age)
    {
        var isAction = dto.FormReason == "action";
        // "closed" counts both as closed and as followed, so it is filed under Following and is
        // never urgent.
        var isClosed = dto.FormReason == "decided" || dto.FormReason == "closed";
        var isFollowing = dto.FormReason == "following" || dto.FormReason == "closed";

        // Only forms still waiting on the reader can be urgent. Closed, followed and done forms
        // never are.
        var urgent = !isClosed && !isFollowing && dto.FormReason != "done" && (dto.FormUrgent || dto.FormOverdue);

        // The trim removes a dangling separator when the type or the reference is empty. For
        // example, an empty type with "F-12" reads "F-12".
        var about = (dto.FormType + " · " + dto.FormReference).Trim(' ', '·');

        return new(
            $"form:{dto.FormRecordId}:{dto.FormReason}:{dto.FormActionWhat}",
            isAction ? FormAction : isFollowing ? FormFollowed : Form,
            dto.ClientId,
            (isClosed || dto.FormReason == "acknowledge") && dto.FormIsStaff ? PaymentWaitingWho : dto.ClientName,
            dto.PrimaryTeamName ?? string.Empty,
            dto.TeamIds,
            // An action has no reference of its own to lead with.
            isAction ? dto.FormActionWhat ?? "An action" : about,

            FormMove(dto),
            dto.FormFrom ?? dto.SubmittedByName ?? "Not recorded",
            dto.SubmittedOn, Stamp(dto.SubmittedOn), FormWhy(dto),
            age, AgeLabel(age, urgent), urgent,
            $"/forms?form={dto.FormRecordId}",
            null, null,
            dto.FormIsStaff ? "Staff" : "Client")
        {
            FormRecordId = dto.FormRecordId,
            FormType = string.IsNullOrWhiteSpace(dto.FormType) ? null : dto.FormType.Trim()
        };
    }

    public static string FormStepWords(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto) => string.Join(" · ", new[]
        {
            dto.FormStepCount > 0 && dto.FormStepNumber > 0 ? $"Step {dto.FormStepNumber} of {dto.FormStepCount}" : null,
            dto.FormStep
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>What a form's movement is: a hand-back is a question, a decline is an answer, and a followed form says where it is.</summary>
    public static string FormMove(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto) => dto.FormReason switch
    {
        "asked" => "Asked you a question",
        "sentback" => "Sent back to you",
        "decided" => dto.FormDeclined ? "Your form was declined" : "Your form was approved",
        "acknowledge" => "Ready for you to read and acknowledge",
        "following" => FormStepWords(dto) is { Length: > 0 } words ? words : "On its way",
        "done" or "closed" => dto.FormOutcome ?? (dto.FormDeclined ? "Declined" : "Done"),
        "action" => "From " + (dto.FormReference ?? "a form") + (dto.FormOverdue ? " · overdue" : ""),
        _ => WaitingBand
    };

    public static string FormWhy(Raldalio.Application.DTOs.Manager.ManagerToDoListRowDto dto)
    {
        var due = dto.FormDueAt is { } d ? Day(d) : null;

        return dto.FormReason switch
        {
            "asked" => dto.FormNote is { Length: > 0 } asked ? $"“{asked}”" : (dto.FormFrom ?? "Somebody") + " asked you a question about it",
            "sentback" => dto.FormNote is { Length: > 0 } sentBack ? $"“{sentBack}”" : "Change it and send it on",
            "decided" => dto.FormNote ?? dto.FormStep ?? string.Empty,
            "following" => dto.FormWith is { Length: > 0 } holder ? "With " + holder : "With somebody else",
            "done" => string.Join(" · ", new[]
            {
                dto.FormNote,
                dto.FormFrom is { Length: > 0 } who ? "Finished by " + who : null
            }.Where(x => !string.IsNullOrWhiteSpace(x))) is { Length: > 0 } read ? read : "Press Clear once you have seen it",
            "closed" => dto.FormNote is { Length: > 0 } closed ? closed + " · press Clear once you have seen it" : "Press Clear once you have seen it",
            "acknowledge" => "Read it, add a comment if you want to, and acknowledge it" + (due is null ? "" : dto.FormOverdue ? " · overdue since " + due : " · by " + due),
            "action" => (string.Join(" · ", new[]
            {
                due is null ? null : "Due " + due,
                dto.FormActionMust ? "must be done before the form closes" : null
            }.Where(x => x is not null)) is { Length: > 0 } stepped ? char.ToUpperInvariant(stepped[0]) + stepped[1..] : "An action on it is yours"),
            _ => (dto.FormStep ?? "Its next step") + " is yours" + (due is null ? "" : dto.FormOverdue ? " · overdue since " + due : " · due " + due)
        };
    }

    public static string AgeLabel(int days, bool urgent = false)
    {
        // For example, 0 reads "Today", 1 reads "1 day" and 5 with urgent reads "5 days · urgent".
        var age = days == 0 ? "Today" : days == 1 ? "1 day" : days + " days";

        return urgent ? age + " · urgent" : age;
    }

    public static string PrioritiesButton(int set) => set == 0 ? "Your priorities" : $"Your priorities · {set} set";

    public static string WaitingWord(int rows) => rows == 0 ? "None now" : $"{rows} waiting";

    /// <summary>Whether two sets of priorities hold the same kinds at the same levels.</summary>
    public static bool SamePriorities(IReadOnlyDictionary<string, string> a, IReadOnlyDictionary<string, string> b) => a.Count == b.Count && a.All(p => b.TryGetValue(p.Key, out var other) && other == p.Value);

    private static string Day(DateTime d) => Raldalio.Client.Funding.FundingText.Day(d);
    private static string Stamp(DateTime d) => Raldalio.Client.Funding.FundingText.Stamp(d);
}
