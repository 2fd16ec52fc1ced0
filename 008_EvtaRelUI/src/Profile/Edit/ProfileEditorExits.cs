using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Users;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    private bool BuildEditExit(UserDetailDto user, int documentId)
    {
        var document = ServiceDocument(documentId);
        var line = document == null ? null : ServiceLine(document.ServiceLineId);
        // Only a raised exit qualifies; a cancellation notice is a separate record with its own
        // withdraw screen, and CanEditExit decides whether the line allows editing at all.
        if (document == null || line == null || !document.IsExit || document.IsExitNotice || !CanEditExit(line)) return false;

        var transfer = document.IsTransfer;
        var inError = document.IsAddedInError;
        // An exit is exactly one of three kinds: a transfer, a line added in error, or an ending.
        // Only an ending asks for a reason and the exit letter date.
        var ending = !transfer && !inError;
        SaveLabel = "Save";
        SetHead(
            "Edit service exit",
            line.ServiceTypeName + " · " + line.ServiceTypeCode,
            line.IsExitPending ? "Saving keeps this exit waiting on a general manager." : "This exit is approved. Saving corrects the record; the line stays ended.");

        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line), null)));
        Items.Add(new FieldRow(new LockedField(
            "What is happening",
            transfer
                ? $"Transferring to {(string.IsNullOrEmpty(document.SuccessorLabel) ? "another service line" : document.SuccessorLabel)}"
                : inError ? ExitBranchError : "Ending",
            "Fixed once raised. Withdraw the exit and raise it again if this is wrong.")));

        var lastDay = new DateField("Last day of service", document.EndDate, true, "Always a Sunday.");
        var received = new DateField("Received", document.HasReceivedDate ? document.ReceivedDate : null, false,
            "The date on the NASC's cancellation notice.");
        var endedClient = user.Status == UserStatus.Ended;
        if (!inError)
        {
            // On a client already ended the dates are fixed at the day the client record carries — an ended line and
            // the record it sits on must agree, so editing one against the other is not a form to offer.
            Items.Add(endedClient
                ? new FieldRow(new LockedField("Last day of service", FundingText.Day(document.EndDate), "The end on this client's record. Bring them back with a New referral before changing it."))
                : new FieldRow(lastDay));
        }
        Items.Add(new FieldRow(received));
        Items.Add(new FieldRow(EnteredField(document)));

        var reasons = ExitReasons.Select(r => Humanize(r.ToString())).ToList();
        var reason = new SelectField("Reason", reasons,
            document.ReasonForExit is { } index && Array.IndexOf(ExitReasons, index) >= 0
                ? Humanize(index.ToString()) : null, required: true);
        // Outcomes become compulsory only once an approved exit already holds them, so an edit
        // cannot blank out what was approved. A pending exit only shows a hint until approval.
        var signedOutcomes = !line.IsExitPending && !string.IsNullOrWhiteSpace(document.OutcomesAchieved);
        var outcomes = new AreaField("Outcomes achieved", document.OutcomesAchieved, OutcomesHint,
            tag: !ending ? null : signedOutcomes ? "Required" : line.IsExitPending ? OutcomesBeforeApproval : null) { Big = true };
        var whatWasWrong = new AreaField("What was wrong", document.Notes,
            "What should have been loaded instead, and anything already invoiced under this line.");
        var comments = new AreaField("Comments", document.Notes,
            VerbatimHint) { Verbatim = true };
        if (inError) Items.Add(new FieldRow(whatWasWrong));
        else
        {
            Items.Add(new GroupHead(ending ? "Reason" : "The handover"));
            if (ending) Items.Add(new FieldRow(reason));
            Items.Add(new FieldRow(comments));
            Items.Add(new GroupHead("Outcomes"));
            Items.Add(new FieldRow(outcomes));
        }

        // The letter that reported it to the NASC. Only once an exit is approved: the letter date belongs to the
        // approval, so a pending exit has no notice of this kind, and editing one does not change that.
        var approvedExit = !line.IsExitPending;
        var letterSent = new DateField("Exit letter sent", OrNull(document.ExitLetterSentDate), false,
            "The day the NASC was emailed, as the approver recorded it.");
        if (ending && approvedExit)
        {
            Items.Add(new GroupHead("The NASC"));
            Items.Add(new FieldRow(letterSent));
        }

        var files = inError ? null : AddFilesItem(documentId,
            emptyText: "Nothing attached. Attach the NASC's letter or the exit paperwork if there is one.");
        _commit = async () =>
        {
            // The recorded end date is the default. It stays unchanged for an in-error line and
            // for a client who is already ended, because neither shows an editable last day.
            DateTime? ended = document.EndDate;
            if (!inError && !endedClient)
            {
                if (!lastDay.TryParse(out ended) || ended == null) return "Give the last day of service.";
                // The Sunday rule applies only when the date actually moved, so an older record
                // that fails the rule can still be saved with its date untouched.
                if (ended.Value.Date != document.EndDate.Date && Rule(ServiceExitRules.SundayRule(ended)) is { } sunday) return sunday;
            }
            if (!received.TryParse(out var receivedOn)) return "The received date does not read as a date.";
            if (inError && whatWasWrong.Blank is null) return "Say what was wrong with this line — it is the only record of why it ended.";

            ReasonForExit? chosen = null;
            DateTime? letterOn = null;
            if (ending)
            {
                if (reason.SelectedIndex < 0) return "Pick the reason this service is ending.";
                chosen = ExitReasons[reason.SelectedIndex];
                if (signedOutcomes)
                {
                    // Outcomes achieved has to be given — and the server will be asked about it by whichever door
                    // saves this, so it is asked now rather than after a network round trip.
                    var missing = Rule(string.IsNullOrWhiteSpace(outcomes.Value)
                        ? "Fill in Outcomes achieved, under Outcomes at the end of the form: what the person achieved while the service ran." : null);
                    if (missing is not null) return missing;
                }
                // A pending exit never shows the letter field, so its stored date is carried
                // through unchanged rather than sent as empty.
                if (!approvedExit) letterOn = OrNull(document.ExitLetterSentDate);
                else if (!letterSent.TryParse(out letterOn)) return "The exit letter date does not read as a date.";
            }
            // Any override prompt has to be dealt with before the save, because the request
            // carries whatever Overriding holds at that moment.
            if (HoldForOverride() is { } overrideFirst) return overrideFirst;

            try
            {
                // The end document uses the same date for start and end. ended.Value is never null
                // here: either it kept document.EndDate or it passed the check above.
                await _apiClient.UpdateServiceDocumentAsync(documentId, new UpdateServiceDocumentRequest
                {
                    ServiceLineId = line.Id,
                    DocumentType = ServiceDocumentType.End,
                    StartDate = ended.Value,
                    EndDate = ended.Value,
                    ReceivedDate = receivedOn.GetValueOrDefault(),
                    EffectiveDate = OrNull(document.EffectiveDate), ProcessedDate = document.ProcessedDate,
                    ReasonForExit = chosen,
                    OutcomesAchieved = inError ? null : outcomes.Blank,
                    ExitLetterSentDate = ending ? letterOn : transfer ? OrNull(document.ExitLetterSentDate) : null,
                    SuccessorServiceLineId = document.SuccessorServiceLineId,
                    AddedInError = inError,
                    Notes = inError ? whatWasWrong.Blank : comments.Blank,
                    OverrideRules = Overriding
                });
                // Files are sent only after the document saves, so a refused save leaves no
                // attachments behind. An in-error line has no files section to flush.
                return files == null ? null : await FlushFilesAsync(documentId);
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }
    private bool BuildWithdrawExit(UserDetailDto user, int documentId)
    {
        var document = ServiceDocument(documentId);
        var line = document == null ? null : ServiceLine(document.ServiceLineId);
        if (document == null || line == null || !document.IsExit) return false;
        // A cancellation notice is withdrawn on its own screen with different rules, so it is
        // routed there before any of the checks below.
        if (document.IsExitNotice) return BuildWithdrawNotice(user, documentId);

        var exited = line.Status == ServiceLineStatus.Exited;
        var approved = exited && !line.IsExitPending;
        // The line is exited but still flagged pending, so no approval ever stands behind it. Only
        // an administrator may withdraw such an exit.
        var orphan = exited && line.IsExitPending;
        if (orphan && !IsAdministrator) return false;
        if (!CanWithdrawExits) return false;
        // Withdrawing this would move an ended client's dates to nothing and reopen their line while they are still
        // ended — a mix of the two. Returning them to service is the remedy, and it is offered.
        if (ReopensUnderEndedClient(user, line)) return false;
        // Outside the delete window, only an administrator gets through. They then see a warning
        // and are asked to confirm at commit.
        if (!IsAdministrator && !document.IsWithinDeleteWindow) return false;
        // A declined exit on a line that never exited leaves the line's status as it was, so
        // withdrawing it changes nothing on the line.
        var stillRefused = document.IsDeclined && !exited;

        Confirm("Withdraw", "Withdraw this exit", delete: true);
        IsWide = true;
        var others = DocumentsOn(line.Id);
        // The count includes this exit, so more than one means another exit still holds the line
        // and its status does not go back.
        var anotherLive = others.Count(d => d.IsExit) > 1;
        // The line returns to the first state that fits: an active hold comes first, then Current
        // if any start document exists, otherwise awaiting authorisation.
        var restoreTo = HoldsOn(line.Id).Any(h => h.IsActive) ? "On hold"
            : others.Any(d => d.DocumentType == ServiceDocumentType.Start) ? "Current" : "Awaiting service authorisation";
        SetHead(
            "Service exit",
            $"{FundingText.Day(document.EndDate)} on {LineLabel(line)}" + (stillRefused ? ", declined." : exited ? "." : ", waiting on a general manager."),
            stillRefused ? "The line stays " + line.StatusDisplay + "." : anotherLive
                ? "The line stays as it is. It has another exit."
                : "The line goes back to " + restoreTo + ".");

        Items.Add(new FieldRow(new LockedField("Exit", FundingText.Day(document.EndDate))));
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        if (stillRefused) Items.Add(new FieldRow(new LockedField("Declined", DeclinedText(document))));
        else if (!document.IsTransfer)
            Items.Add(new FieldRow(exited
                ? new LockedField("Approved", approved ? ApprovedText(document) : "Nobody. The old system ended this line without an approval")
                : new LockedField("Waiting on", WaitingOnText(document))));
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField(
            "This service line",
            stillRefused ? "Stays " + line.StatusDisplay : anotherLive ? "Stays as it is; the line has another exit" : "Back to " + restoreTo + ", with its service authorisations as they were")));
        Items.Add(new FieldRow(new LockedField(
            "The exit",
            document.IsAddedInError ? "Deleted, with what was wrong written on it" : "Deleted, with the reason and outcomes written on it")));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the withdrawal and who withdrew it")));

        var outsideWindow = IsAdministrator && !document.IsWithinDeleteWindow;
        if (approved) Items.Add(new NoteLine(RuleNote("A general manager has approved this exit, so it is the record of a service that ended. Withdrawing it reopens the line as though the ending never happened."), "warn"));
        if (orphan) Items.Add(new NoteLine(RuleNote("The old system ended this line without an approval behind it. Withdrawing the exit reopens the line as though it never ended."), "warn"));
        if (approved && document.IsTransfer) Items.Add(new NoteLine("This was a transfer. The line it handed over to stays as it is — end or withdraw that one separately.", "warn"));
        if (outsideWindow) Items.Add(new NoteLine(RuleNote(DeleteWindowRule), "warn"));
        _commit = async () =>
        {
            // For an approved exit only an administrator is asked to confirm, since others could
            // not reach this screen. An orphan exit always asks.
            if (Rule(approved ? (IsAdministrator ? "A general manager has approved this exit, so it is the record of a service that ended. Withdrawing it reopens the line as though the ending never happened." : null) : orphan ? "The old system ended this line without an approval behind it. Withdrawing the exit reopens the line as though it never ended." : null) is { } serious) return serious;
            if (Rule(outsideWindow ? DeleteWindowRule : null) is { } stale) return stale;
            if (HoldForOverride() is { } overrideFirst) return overrideFirst;
            try
            {
                await _apiClient.DeleteServiceDocumentAsync(documentId);
                return null;
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }
    private bool BuildApproveExit(int documentId)
    {
        if (!CanApproveExits || !CanExitServices) return false;
        var document = ServiceDocument(documentId);
        var line = document == null ? null : ServiceLine(document.ServiceLineId);
        // Transfers never come here. The line must be waiting on approval, which is the only state
        // approval can act on.
        if (document == null || line == null || !document.IsExit || document.IsTransfer || !line.IsExitPending) return false;
        var asksLetter = !document.IsAddedInError;
        var stop = DepositStopLine(document);
        // An in-error exit sends no letter. It is only offered for approval when a deposit stop
        // line gives it something to report.
        if (!asksLetter && stop is null) return false;

        // Outcomes are asked for only when the rule finds them missing for this reason for exit.
        // The same rule is checked again at commit against what was typed.
        var asksOutcomes = Raldalio.Core.Services.ServiceExitRules.OutcomesRule(document.ReasonForExit, document.OutcomesAchieved) is not null;
        Confirm("Approve", "Approve the exit");
        IsWide = true;
        SetHead(
            "Service exit",
            $"{FundingText.Day(document.EndDate)} on {LineLabel(line)}.",
            asksOutcomes
                ? "Fill in Outcomes achieved, and record the date the exit letter went to the NASC."
                : asksLetter
                    ? "Record the date the exit letter went to the NASC."
                    : "Approving ends the line and takes this exit out of the To do list.");
        Items.Add(new FieldRow(new LockedField("Exit", FundingText.Day(document.EndDate))));
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        Items.Add(new FieldRow(new LockedField("Submitted by", SubmittedText(document))));
        if (document.IsAddedInError) Items.Add(new FieldRow(new LockedField("Reason for exit", ExitBranchError)));

        AreaField? outcomes = null;
        if (asksOutcomes)
        {
            Items.Add(new GroupHead("Outcomes"));
            outcomes = new AreaField("Outcomes achieved", null,
                "What the person achieved while the service ran. Their own words where they gave them, verbatim.",
                required: true);
            Items.Add(new FieldRow(outcomes));
        }

        // The date the letter went to the NASC — only where an exit reports to the NASC.
        DateField? sentOn = null;
        if (asksLetter)
        {
            Items.Add(new GroupHead("The NASC"));
            sentOn = new DateField("Exit letter sent",
                document.ExitLetterSentDate is { } sentAt && sentAt.Year > 1900 ? sentAt : null,
                true, "The date it went to the NASC coordinator.");
            Items.Add(new FieldRow(sentOn));
        }

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("This service line", "Exited after " + FundingText.Day(document.EndDate))));
        Items.Add(new FieldRow(new LockedField(
            "The exit",
            asksOutcomes
                ? "Approved by you, with the outcomes and the letter date"
                : asksLetter ? "Approved by you, with the letter date" : "Approved by you")));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the approval and who gave it")));
        if (stop is not null) Items.Add(new NoteLine(stop, "warn"));

        _commit = async () =>
        {
            if (outcomes is not null
                && Rule(Raldalio.Core.Services.ServiceExitRules.OutcomesRule(document.ReasonForExit, outcomes.Value)) is { } missingOutcomes)
                return missingOutcomes;
            DateTime? letterOn = null;
            if (asksLetter)
            {
                // sentOn is always set when asksLetter is true. The letter date is required here,
                // even though editing an exit allows it to stay blank.
                if (!sentOn!.TryParse(out letterOn) || letterOn == null) return "Give the date the exit letter went to the NASC.";
                // The comparison uses the NZ clock's today, not the machine's local date, so a
                // letter sent today never counts as future on a server in another zone.
                if (letterOn.Value.Date > NzClock.Today) return "The letter cannot have gone on a day that has not come yet.";
            }
            if (HoldForOverride() is { } overrideFirst) return overrideFirst;
            try
            {
                var saved = await _apiClient.ApproveServiceLineExitAsync(line.Id, new ApproveExitRequest
                {
                    ExitDocumentId = document.Id,
                    ExitLetterSentDate = letterOn?.Date,
                    OutcomesAchieved = outcomes?.Blank,
                    OverrideRules = Overriding
                });
                // The approval can close the client's last live line. The prompt that follows
                // depends on what the server returns, not on the state before approval.
                NoteLastLine(saved);
                return null;
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }

    // ───────────────────── withdrawing a logged cancellation notice ─────────────────────

    private bool BuildWithdrawNotice(UserDetailDto user, int documentId)
    {
        var notice = ServiceDocument(documentId);
        var line = notice == null ? null : ServiceLine(notice.ServiceLineId);
        if (notice == null || line == null || !notice.IsExit || !notice.IsExitNotice) return false;
        if (!MayWithdrawNotice(user, notice, line)) return false;

        Confirm("Withdraw", "Withdraw this notice", delete: true);
        IsWide = true;
        // EnteredOn holds a placeholder year on older notices, so the received date is shown in
        // its place. For example, a year of 1 falls back to ReceivedDate.
        var loggedOn = Stamp(notice.EnteredOn.Year > 1900 ? notice.EnteredOn : notice.ReceivedDate);
        SetHead(
            "NASC cancellation",
            LineLabel(line) + ". Loaded " + loggedOn + ".",
            "The line stays " + line.StatusDisplay + ".");

        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        Items.Add(new FieldRow(ReceivedFromNasc(notice, line)));
        Items.Add(new FieldRow(new LockedField("Last day of service", FundingText.Day(notice.EndDate))));
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("This service line", "Stays " + line.StatusDisplay)));
        Items.Add(new FieldRow(new LockedField("The notice", "Deleted, with its file")));
        // The one change the notice itself makes: it was what put the line on the managers' To do list, ready to
        // exit once its date had passed. Withdrawing it leaves the line as it was, but off that queue.
        Items.Add(new FieldRow(new LockedField("The service managers' To do list", "Ready for exit comes off it")));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the withdrawal and who withdrew it")));

        var outside = IsAdministrator && !notice.IsWithinDeleteWindow;
        if (outside) Items.Add(new NoteLine(RuleNote(DeleteWindowRule), "warn"));
        _commit = async () =>
        {
            if (Rule(outside ? DeleteWindowRule : null) is { } stale) return stale;
            if (HoldForOverride() is { } overrideFirst) return overrideFirst;
            try
            {
                await _apiClient.DeleteServiceDocumentAsync(documentId);
                return null;
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }
    /// <summary>
    /// The person who raised a notice may withdraw it with authorisation rights alone; anyone else
    /// needs exit rights. The delete window and the ended-client guard apply in every case.
    /// </summary>
    private bool MayWithdrawNotice(UserDetailDto user, ServiceDocumentListDto notice, ServiceLineListDto line)
        => CanEditRecords
           && (CanExitServices || (CanAddAuthorisation && ViewerUserId is int viewer && notice.CreatedById == viewer))
           && (IsAdministrator || notice.IsWithinDeleteWindow)
           && !ReopensUnderEndedClient(user, line);

    // ───────────────────── declining a set-to-end exit ─────────────────────
    private bool BuildDeclineExit(int documentId)
    {
        if (!CanApproveExits || !CanExitServices) return false;
        var document = ServiceDocument(documentId);
        var line = document == null ? null : ServiceLine(document.ServiceLineId);
        if (document == null || line == null || !document.IsExit || document.IsTransfer || document.IsExitNotice
            || document.IsDeclined || !line.IsExitPending || line.Status != ServiceLineStatus.ExitPending) return false;

        Confirm("Decline", "Decline the exit", delete: true);
        IsWide = true;
        var submitter = document.SubmittedByName is { Length: > 0 } who ? who : "the person who submitted it";
        var restoreTo = HoldsOn(line.Id).Any(h => h.IsActive) ? "On hold"
            : DocumentsOn(line.Id).Any(d => d.DocumentType == ServiceDocumentType.Start) ? "Current" : "Awaiting service authorisation";
        SetHead(
            "Service exit",
            $"{FundingText.Day(document.EndDate)} on {LineLabel(line)}, waiting on you.",
            $"Goes back to {submitter}.");

        Items.Add(new FieldRow(new LockedField("Exit", FundingText.Day(document.EndDate))));
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        Items.Add(new FieldRow(new LockedField("Submitted by", SubmittedText(document))));

        var why = new AreaField("Why", null, "Goes back to the person who submitted it, in your words.",
            required: true);
        Items.Add(new FieldRow(why));

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("This service line", "Stays " + restoreTo)));
        Items.Add(new FieldRow(new LockedField("The exit", $"Goes back to {submitter} to correct or withdraw")));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the decision, the reason and who made it")));

        _commit = async () =>
        {
            // A reason made only of spaces counts as missing. The reason is trimmed before it is
            // sent, because it goes back to the submitter word for word.
            if (why.Blank is null) return "Say why the exit is declined. It goes back to the person who submitted it, in your words.";
            try
            {
                await _apiClient.DeclineServiceLineExitAsync(line.Id, new DeclineExitRequest { ExitDocumentId = document.Id, Reason = why.Value.Trim() });
                return null;
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }

    /// <summary>
    /// Who submitted an exit and when — the managers' To do card names them, so the page that corrects it
    /// says who it comes back to and since when, not just an id and a date.
    /// </summary>
    private static string SubmittedText(ServiceDocumentListDto exit)
    {
        // A submission time with a year of 1900 or earlier counts as absent, and the creation time
        // is shown in its place.
        var at = Stamp(exit.SubmittedAt is { Year: > 1900 } sub ? sub : exit.CreatedAt);
        return exit.SubmittedByName is { Length: > 0 } who ? $"{who} · {at}" : at;
    }
    /// <summary>
    /// Since when an exit has waited on a general manager.
    /// </summary>
    private static string WaitingOnText(ServiceDocumentListDto exit)
        => "A general manager · since " + Stamp(exit.SubmittedAt is { Year: > 1900 } sub ? sub : exit.CreatedAt);

    /// <summary>Who approved an exit and when — older records carry no name, so the role stands in.</summary>
    private static string ApprovedText(ServiceDocumentListDto exit)
    {
        // Older approvals have no processed date. In that case the text names only who approved,
        // with no time.
        var at = exit.ProcessedDate is { Year: > 1900 } done ? Stamp(done) : (string?)null;
        var who = exit.ApprovedByName is { Length: > 0 } name
            ? $"{name}, {exit.ApprovedByRole ?? "general manager"}" : "A general manager";
        return at != null ? $"{who} · {at}" : who;
    }

    /// <summary>Who declined an exit and when — older records carry no name, so the role stands in.</summary>
    private static string DeclinedText(ServiceDocumentListDto exit)
    {
        var who = exit.DeclinedByName is { Length: > 0 } name
            ? $"{name}, {exit.DeclinedByRole ?? "general manager"}" : "A general manager";
        return exit.DeclinedAt is { } at ? $"{who} · {Stamp(at)}" : who;
    }
    private void NoteLastLine(ApprovedExitDto? approved)
    {
        if (approved is null || !approved.ClosedLastLiveLine || _user is null) return;
        // The service-from date given by the server comes first. Otherwise it is the day after the
        // end: an end on Sunday 7th gives Monday 8th. With neither, no prompt is shown.
        var leaves = approved.ExitServiceFrom ?? approved.ServiceEndedOn?.AddDays(1);
        if (leaves is not { } day) return;
        var name = _user.PreferredName is { Length: > 0 } p ? p : _user.FirstName;
        // A missing client id of zero or below falls back to the user on this screen.
        SavedLastLine = new LastLinePrompt(approved.ServiceClientId > 0 ? approved.ServiceClientId : _user.Id, name, day,
            NzClock.Today, approved.ServiceEndedOn);
    }
    private static string? FileRefusal(FilesField files, bool isNew, string required)
    {
        // A new record must come with at least one file, while an existing one is checked only
        // against removing its last file.
        if (isNew) return files.HasAny ? null : required;
        // A record is not removed by deleting its files. A record may open empty; nothing else does, and once it
        // has a file it must keep one.
        return files.Stored.Count > 0 && !files.HasAny ? LastFileRemoved : null;
    }
    private FilesField AddFilesItem(int? documentId, string entity = ServiceDocumentEntity, string category = ServiceDocumentCategory, IReadOnlyList<string>? allowedTypes = null, string heading = "Files", string? emptyText = null, string addLabel = "Attach a file",
        bool readOnly = false, Func<bool>? when = null,
        bool catchAll = false, string? hint = null)
    {
        var item = new FilesField(documentId, entity, category, allowedTypes)
        {
            Heading = heading,
            EmptyText = emptyText ?? "No file attached. The funder's paperwork goes here.",
            AddLabel = addLabel,
            ReadOnly = readOnly,
            When = when,
            CatchAll = catchAll,
            Hint = hint
        };
        // The first files section added becomes the main one. Every section is still kept in
        // _fileGroups so all of them get flushed.
        _files ??= item;
        _fileGroups.Add(item);
        Items.Add(item);
        return item;
    }
}
