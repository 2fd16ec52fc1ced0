using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// What an edit does: loads one record's fields and other side, builds the form for it,
/// and knows how to save what the user typed.
/// <para>
/// The page holds everything else. It owns the overlay, the fields and the save bar, so this
/// class holds only what differs between one edit and the next.
/// </para>
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>An exit, loaded onto its line, ready to send for approval.</summary>
    private bool BuildExitForm(ServiceLineListDto line, ServiceDocumentListDto? correcting)
    {
        MarkAdd(true);
        Eyebrow = "End";
        IsWide = true;
        SaveLabel = "Send for approval";
        SetHead("Service exit", LineLabel(line) + " ends. The last day, why, and what was achieved.", null);

        if (correcting is not null)
        {
            Items.Add(new NoteLine(DeclinedNote(correcting), "warn"));
        }

        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line)), null));
        Items.Add(new FieldRow(new LockedField("Document type", "Service exit"), null));
        Items.Add(new GroupHead("What is ending", null));

        // An exit is not always the end of a service: the person may carry on under another
        // service type. A correction never offers a successor.
        var successorType = correcting is null
            ? SuccessorTypeFor(line)
            : null;

        // What is already running on the other side. A line with its authorisation loaded comes
        // first, so the transfer is only offered once that authorisation is in — unless an
        // administrator raises it anyway.
        var existingSuccessor =
            successorType is null ? null :
            LiveLines()
                .Where(l => l.ServiceTypeName == successorType!.Name)
            .OrderByDescending(l => l.HasAuthorisation)
                .ThenByDescending(l => l.StartDate)
                .FirstOrDefault();
        bool successorHasSa = existingSuccessor is not null && existingSuccessor.HasAuthorisation;
        bool transferAvailable = successorType is not null && (successorHasSa || IsAdministrator);

        List<string> branches = transferAvailable
            ? [ExitBranchEnding, ExitBranchTransfer, ExitBranchError]
            : [ExitBranchEnding, ExitBranchError];

        var branch = new SelectField("What is happening", branches,
            correcting is not null && correcting.IsAddedInError ? ExitBranchError : ExitBranchEnding);
        Items.Add(new FieldRow(branch, null));

        if (successorType is not null && !transferAvailable)
            Items.Add(new NoteLine(TransferWaitsOnSa(successorType.Name), "info"));

        // Read when the form is painted, not when it is built: the user picks the branch, and the
        // footnote keeps up with what they have chosen.
        _footnoteRead = () => branch.SelectedIndex == 0 ? EndingFootnote : null;

        // Checked once when the form is built, not on each paint: if whatever holds up an error
        // exit changes while the form is open, the save label and status keep the first answer.
        bool errorNeedsApproval = DepositStopsExitOn(line.Id, correcting?.Id);

        // A line added in error that nothing holds up is saved straight through; everything else
        // goes to the general manager.
        _saveLabelRead = () => branch.SelectedIndex == 2 && !errorNeedsApproval ? "Save" : _saveLabel;

        _addStatus = () => branch.SelectedIndex == 2 && !errorNeedsApproval
            ? "Not saved yet"
            : "Not sent yet";

        // A successor starts the day after this one ends — there can be no gap.
        SelectField? transferTo = null;
        var transferNames = new List<string>();
        if (successorType is not null && transferAvailable)
        {
            if (existingSuccessor is not null) transferNames.Add(LineLabel(existingSuccessor));
            if (IsAdministrator) transferNames.Add(NewLineLabel(successorType));

            transferTo = new SelectField("Transferring to", transferNames, transferNames[0],
                hint: IsAdministrator
                    ? "The line the support continues on. A new line starts the day after this one ends."
                    : "The line the support continues on.");
            Items.Add(new FieldRow(transferTo, null) { When = () => branch.SelectedIndex == 1 });
        }

        string? ApprovalNote() => branch.SelectedIndex == 1 && !successorHasSa
            ? $"The {successorType!.Name} line has no service authorisation loaded yet. It waits in the co-ordinator's To do until one is."
            : null;

        if (successorType is not null && IsAdministrator)
        {
            Items.Add(new LiveNote(ApprovalNote, () => "warn"));
        }

        // A year of 1900 or earlier is read as an unset date, so the field opens blank. A
        // correction that was added in error never prefills a last day, because that branch had
        // none.
        var lastDay = new DateField("Last day of service",
            correcting is not null && !correcting.IsAddedInError && correcting.EndDate.Year > 1900 ? correcting.EndDate : null,
            required: true, help: "Always a Sunday.");
        var received = new DateField("Received", correcting?.HasReceivedDate == true ? correcting.ReceivedDate : null,
            help: "The date on the NASC's cancellation notice.");

        Items.Add(new FieldRow(lastDay, null) { When = () => branch.SelectedIndex != 2 });
        // This live note runs on every paint whatever the branch, so a bad date still warns while
        // the field is hidden on the error branch. The save path skips that check for error fixes.
        Items.Add(new LiveNote(() => Rule(Raldalio.Core.Services.ServiceExitRules.SundayRule(lastDay.Parsed)), () => "warn"));
        Items.Add(new FieldRow(received, null) { When = () => branch.SelectedIndex == 0 });

        Items.Add(new GroupHead("What was wrong", null) { When = () => branch!.SelectedIndex == 2 });
        var whatWasWrong = new AreaField("What was wrong", correcting is not null && correcting.IsAddedInError ? correcting.Notes : null, null, false, "Required");
        Items.Add(new FieldRow(whatWasWrong, null) { When = () => branch!.SelectedIndex == 2 });
        Items.Add(new FieldRow(new LockedField("Exit letter sent", "Not needed"), null) { When = () => branch!.SelectedIndex == 2 });

        Items.Add(new GroupHead("Reason", null) { When = () => branch!.SelectedIndex != 2 });
        var reasonLabels = ExitReasons.Select(r => Humanize(r.ToString())).ToList();
        // A stored reason that is no longer in ExitReasons leaves the select empty, so the user
        // must pick again instead of seeing a stale label.
        var reason = new SelectField("Reason", reasonLabels,
            correcting?.ReasonForExit is { } reasonForExit && Array.IndexOf(ExitReasons, reasonForExit) >= 0
                ? Humanize(reasonForExit.ToString())
                : null);
        Items.Add(new FieldRow(reason, null) { When = () => branch!.SelectedIndex != 2 });

        Items.Add(new GroupHead("The handover", null) { When = () => branch!.SelectedIndex == 1 });
        var comments = new AreaField("Comments", correcting is not null && !correcting.IsAddedInError ? correcting.Notes : null, VerbatimHint)
        {
            Verbatim = true,
        };
        Items.Add(new FieldRow(comments, null) { When = () => branch!.SelectedIndex == 1 });

        Items.Add(new GroupHead("Outcomes", null) { When = () => branch!.SelectedIndex != 2 });
        var outcomes = new AreaField("Outcomes achieved", correcting?.OutcomesAchieved, OutcomesHint, false,
            OutcomesBeforeApproval)
        {
            Big = true,
            TagWhen = () => branch!.SelectedIndex != 2,
        };
        Items.Add(new FieldRow(outcomes, null) { When = () => branch!.SelectedIndex != 2 });
        Items.Add(new LiveNote(() => Rule(Raldalio.Core.Services.ServiceExitRules.OutcomesRule(branch.SelectedIndex == 2 ? ReasonForExit.AddedInError : branch.SelectedIndex == 1 ? ReasonForExit.TransferringService : reason.SelectedIndex < 0 ? null : ExitReasons[reason.SelectedIndex], outcomes.Blank)), () => "warn"));

        AddFilesItem(correcting?.Id, ServiceDocumentEntity, ServiceDocumentCategory,
            null, "Files", "Nothing attached. Attach the NASC's letter or the exit paperwork if there is one.",
            "Attach a file", false, () => branch.SelectedIndex != 2);

        int clientId = _serviceClientId;
        // Validation runs in a fixed order and stops at the first message, so the user sees one
        // problem at a time. The override hold comes after the field checks, so it is never asked
        // about a form that would fail anyway.
        _commit = async () =>
        {
            bool toEnd = branch.SelectedIndex == 0;
            bool transferring = branch.SelectedIndex == 1;
            bool errorFix = branch.SelectedIndex == 2;

            DateTime? lastDayParsed = null;
            DateTime? receivedDay = null;
            // The error branch hides the last-day field, so its date is neither required nor
            // checked against the Sunday rule.
            if (!errorFix && (lastDay.TryParse(out lastDayParsed) is false || lastDayParsed is null))
                return "Give the last day of service.";

            // Only the ending branch checks the received date. A transfer shows no received field
            // and leaves the date unread, so it is sent as default.
            if (toEnd && received.TryParse(out receivedDay) && receivedDay is not null
                && receivedDay.Value.Date > Raldalio.Core.Time.NzClock.Today)
                return "The notice cannot have been received on a day that has not come yet.";

            if (errorFix && string.IsNullOrWhiteSpace(whatWasWrong.Blank))
                return "Say what was wrong with this line.";

            string? messageFromRule = errorFix
                ? null
                : Rule(Raldalio.Core.Services.ServiceExitRules.SundayRule(lastDayParsed));
            if (messageFromRule is not null) return messageFromRule;

            // Ending and transferring need a reason; fixing an error has nothing to say about it.
            if (!errorFix && reason.SelectedIndex < 0)
                return "Pick the reason this service is ending.";

            string? held = HoldForOverride();
            if (held is not null) return held;

            // On the error branch there is no last day, so start and end both fall back to the
            // line's start date. The request always carries some date.
            var request = new UpdateServiceDocumentRequest
            {
                ServiceLineId = line.Id,
                DocumentType = ServiceDocumentType.ServiceExit,
                StartDate = lastDayParsed ?? line.StartDate,
                EndDate = lastDayParsed ?? line.StartDate,
                ReceivedDate = receivedDay ?? default,
                ReasonForExit = errorFix ? null : transferring ? ReasonForExit.TransferringService : ExitReasons[reason.SelectedIndex],
                OutcomesAchieved = errorFix ? null : outcomes.Blank,
                AddedInError = errorFix,
                Notes = errorFix ? whatWasWrong.Blank : comments.Blank,
                OverrideRules = Overriding,
            };

            // A line opened here for the transfer, so a failure can take it off again.
            int createdLineId = 0;
            try
            {
                int id;
                // A transfer names the line it continues on: the one already running, or a new one
                // that starts the day after this one ends.
                if (transferring && transferTo is not null)
                {
                    if (transferTo.Selected == NewLineLabel(successorType!))
                        createdLineId = await _apiClient.CreateServiceLineAsync(new CreateServiceLineRequest
                        {
                            ServiceClientId = clientId, ServiceTypeId = successorType!.Id, NascId = line.NascId, NascCoordinator = line.NascCoordinator,
                            ReferralDate = line.ReferralDate ?? lastDayParsed!.Value.AddDays(1), StartDate = lastDayParsed!.Value.AddDays(1), OverrideRules = Overriding,
                        });
                    request.SuccessorServiceLineId = createdLineId > 0 ? createdLineId : existingSuccessor?.Id;
                }
                if (correcting is not null)
                {
                    await _apiClient.UpdateServiceDocumentAsync(correcting.Id, request);
                    id = correcting.Id;
                }
                else
                {
                    id = await _apiClient.CreateServiceDocumentAsync(request);
                }

                string? filed = await FlushFilesAsync(id);
                // A new exit whose files fail to attach is rolled back, so no half-filed exit is
                // left. A correction already existed before this save, so it stays, and the file
                // message is returned as it is.
                if (filed is not null && correcting is null)
                {
                    return await RollBackAsync(id, filed, createdLineId);
                }

                return filed;
            }
            catch (Exception ex)
            {
                // Any failure from the API or the file upload becomes a message on the form rather
                // than an exception out of the save. A line opened for the transfer is taken off
                // again, so it is not left with nothing transferring into it.
                if (createdLineId > 0)
                    try { using (Continuation.Begin()) await _apiClient.DeleteServiceLineAsync(createdLineId); }
                    catch (Exception rollback) { return $"{ex.ToUserMessage()} The {successorType?.Name} line was created before this failed and could not be removed again — it is on the record with nothing transferring into it. Removing it failed with: {rollback.ToUserMessage()}"; }
                return Refused(ex);
            }
        };

        return true;
    }

    /// <summary>The message a transfer carries once somebody is running the successor service: the
    /// transfer is offered only with that authorisation, so a person is never sent to a line that is
    /// still a draft and cannot be approved.</summary>
    internal static string TransferWaitsOnSa(string successorName) =>
        $"Transferring to {successorName} is offered once the {successorName} service authorisation has been received and loaded on their {successorName} line.";

    /// <summary>
    /// The exit a person lodged that a general manager declined, so the person reads the reason
    /// back when they correct it.
    /// </summary>
    private ServiceDocumentListDto? DeclinedOn(ServiceLineListDto line)
    {
        // The newest declined exit on the loaded documents wins (highest id). If none is loaded,
        // the line's own declined id is looked up, and it counts only if that document is still
        // declined.
        var exit = DocumentsOn(line.Id)
            .Where(d => d.IsExit && d.IsDeclined && !d.IsExitNotice)
            .OrderByDescending(d => d.Id)
            .FirstOrDefault()
            ?? (line.DeclinedExitId is int id && ServiceDocument(id) is { IsDeclined: true } one ? one : null);
        // Notices are left out so a declined cancellation notice is never offered back as an exit
        // to correct.
        return exit;
    }

    /// <summary>What a general manager said about the exit that came back, and who said it when.</summary>
    private static string DeclinedNote(ServiceDocumentListDto exit)
    {
        var reason = exit.DeclinedByName is { Length: > 0 } who ? " by " + who : string.Empty;
        var when = exit.DeclinedAt is { } at ? " on " + Stamp(at) : string.Empty;
        // Each part is optional. With neither name nor time the note reads "Declined: " followed
        // by the reason or "no reason recorded".
        return $"Declined{reason}{when}: {(exit.DeclineReason is { Length: > 0 } r ? r : "no reason recorded")}";
    }

    /// <summary>
    /// The NASC's cancellation notice lodged on a line, if there is one.
    /// </summary>
    private ServiceDocumentListDto? NoticeOn(ServiceLineListDto line) =>
        DocumentsOn(line.Id)
            .Where(d => d.IsExit && d.IsExitNotice)
            .OrderByDescending(d => d.Id)
            .FirstOrDefault()
        ?? (line.ExitNoticeId is int id && ServiceDocument(id) is { IsExitNotice: true } one ? one : null);

    /// <summary>
    /// Lodging the NASC's cancellation letter against a line, for the service managers to complete
    /// the exit from.
    /// </summary>
    private bool BuildAddExitNotice(int lineId)
    {
        var line = ServiceLine(lineId);
        if (line is null) return false;

        // Either right is enough to lodge a notice; a user with neither gets no form.
        if (!CanAddAuthorisation && !CanExitServices) return false;

        // Only where the line has not exited, no exit waits on it, and no notice or declined exit
        // is already on it.
        if (line.Status == ServiceLineStatus.Exited
            || line.IsExitPending
            || NoticeOn(line) is not null || line.ExitNoticeId is not null
            || DeclinedOn(line) is not null || line.DeclinedExitId is not null)
            return false;

        MarkAdd(true);
        Eyebrow = "Load";
        SaveLabel = "Send to the service managers";
        _addStatus = () => "Not added yet";
        SetHead("NASC cancellation", LineLabel(line) + ". The NASC's notice that this service is cancelled.", "Goes to the service managers' To do list to complete the exit.");

        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line)), null));
        Items.Add(new FieldRow(new LockedField("Document type", "Service exit"), null));
        Items.Add(new GroupHead("The notice", null));

        var received = new DateField("Received", null, true, "The date on the NASC's notice.");
        var lastDay = new DateField("Last day of service", null, true, "As the notice states it. Always a Sunday.");
        Items.Add(new FieldRow(received, null));
        Items.Add(new FieldRow(lastDay, null));
        // The Sunday warning shows only once the date parses, so a half-typed date gives no
        // warning.
        Items.Add(new LiveNote(
            () => lastDay.TryParse(out var day) && day is { } d
                ? Raldalio.Core.Services.ServiceExitRules.SundayRule(d)
                : null,
            () => "warn"));

        AddFilesItem(null, ServiceDocumentEntity, ServiceDocumentCategory,
            null, "Files", "Nothing attached. Attach the NASC's cancellation notice.", "Attach the notice");

        _commit = async () =>
        {
            if (received.TryParse(out var receivedDate) is false || receivedDate is null)
                return "Give the date on the NASC's notice.";
            if (receivedDate.Value.Date > Raldalio.Core.Time.NzClock.Today)
                return "The notice cannot have been received on a day that has not come yet.";
            if (lastDay.TryParse(out var day) is false || day is null)
                return "Give the last day of service, as the notice states it.";

            string? sunday = Rule(Raldalio.Core.Services.ServiceExitRules.SundayRule(day.Value));
            if (sunday is not null) return sunday;

            string? held = HoldForOverride();
            if (held is not null) return held;
            try
            {
                var request = new CreateServiceDocumentRequest
                {
                    ServiceLineId = line.Id,
                    DocumentType = ServiceDocumentType.ServiceExit,
                    StartDate = day.Value,
                    EndDate = day.Value,
                    ReceivedDate = receivedDate.Value,
                    IsExitNotice = true,
                    OverrideRules = Overriding,
                };
                int documentId = await _apiClient.CreateServiceDocumentAsync(request);
                string? filed = await FlushFilesAsync(documentId);

                // A notice whose files fail is rolled back, so the service managers never get a
                // notice without its letter.
                if (filed is not null) return await RollBackAsync(documentId, filed);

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
    /// Completing a received cancellation notice: the exit reasons and outcomes that turn the
    /// notice into a service exit, sent for a general manager to approve.
    /// </summary>
    private bool BuildCompleteExit(ServiceLineListDto line, ServiceDocumentListDto notice)
    {
        MarkAdd(true);
        Eyebrow = "End";
        IsWide = true;
        SaveLabel = "Send for approval";
        _addStatus = () => "Not sent yet";
        SetHead("Service exit", LineLabel(line) + " ends. The last day, why, and what was achieved.", EndingFootnote);

        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line)), null));
        Items.Add(new FieldRow(new LockedField("Document type", "Service exit"), null));
        Items.Add(new GroupHead("What is ending", null));
        Items.Add(new FieldRow(new LockedField("What is happening", ExitBranchEnding, "The NASC cancelled this service."), null));

        // Prefilled from the notice's date. A year of 1900 or earlier means the notice carried
        // none.
        var lastDay = new DateField("Last day of service", notice.EndDate.Year > 1900 ? notice.EndDate : null,
            required: true, help: "Always a Sunday.");
        Items.Add(new FieldRow(lastDay, null));
        Items.Add(new LiveNote(
            () => lastDay.TryParse(out var day) && day is { } d
                ? Raldalio.Core.Services.ServiceExitRules.SundayRule(d)
                : null,
            () => "warn"));

        Items.Add(new GroupHead("The NASC's notice", null));
        Items.Add(new FieldRow(ReceivedFromNasc(notice, line), null));
        Items.Add(new FieldRow(EnteredField(notice), null));

        Items.Add(new GroupHead("Reason", null));
        var reason = new SelectField("Reason", [.. ExitReasons.Select(r => Humanize(r.ToString()))]);
        Items.Add(new FieldRow(reason, null));

        var comments = new AreaField("Comments", null, VerbatimHint)
        {
            Verbatim = true,
        };
        Items.Add(new FieldRow(comments, null));

        Items.Add(new GroupHead("Outcomes", null));
        var outcomes = new AreaField("Outcomes achieved", null, OutcomesHint, false,
            OutcomesBeforeApproval)
        {
            Big = true,
        };
        Items.Add(new FieldRow(outcomes, null));

        AddFilesItem(
            notice.Id,
            ServiceDocumentEntity,
            ServiceDocumentCategory,
            null,
            "Files",
            "Nothing attached. Attach the NASC's notice or the exit paperwork if there is one.");

        _commit = async () =>
        {
            if (lastDay.TryParse(out var lastDayParsed) is false || lastDayParsed is null)
                return "Give the last day of service.";
            if (Rule(Raldalio.Core.Services.ServiceExitRules.SundayRule(lastDayParsed)) is { } bad) return bad;
            if (reason.SelectedIndex < 0) return "Pick the reason this service is ending.";

            string? held = HoldForOverride();
            if (held is not null) return held;

            try
            {
                var request = new UpdateServiceDocumentRequest
                {
                    ServiceLineId = line.Id,
                    DocumentType = ServiceDocumentType.ServiceExit,
                    StartDate = lastDayParsed.Value,
                    EndDate = lastDayParsed.Value,
                    ReceivedDate = notice.HasReceivedDate ? notice.ReceivedDate : default,
                    ReasonForExit = ExitReasons[reason.SelectedIndex],
                    OutcomesAchieved = outcomes.Blank,
                    Notes = comments.Blank,
                    CompletesNotice = true,
                    OverrideRules = Overriding,
                };
                // The notice document itself is updated with CompletesNotice, so the notice
                // becomes the exit rather than a second document being created.
                await _apiClient.UpdateServiceDocumentAsync(notice.Id, request);

                // No rollback here: the notice existed before, so a file failure only returns its
                // message and the completed update stands.
                return await FlushFilesAsync(notice.Id);
            }
            catch (Exception ex)
            {
                return Refused(ex);
            }
        };
        return true;
    }

    /// <summary>Who may approve, lodge and withdraw exits. The page sets these from the register's
    /// access.</summary>
    public bool CanApproveExits { get; set; }
    public bool CanExitServices { get; set; }
    public bool CanWithdrawExits { get; set; }

    /// <summary>A waiting exit may be edited by whoever approves exits, or by somebody who can both edit
    /// records and lodge exits; any other exit only by an administrator who can do both.</summary>
    private bool CanEditExit(ServiceLineListDto line) => line.IsExitPending
        ? CanApproveExits || (CanEditRecords && CanExitServices)
        : IsAdministrator && CanEditRecords && CanExitServices;

    /// <summary>Whether saving an exit reopens a client whose account has ended: only while the line
    /// carries exactly one exit.</summary>
    private bool ReopensUnderEndedClient(UserDetailDto user, ServiceLineListDto line) =>
        user.Status == UserStatus.Ended
        && DocumentsOn(line.Id).Count(d => d.IsExit) == 1;

    /// <summary>
    /// The letter to the NASC and the approval it waits on, as one row.
    /// </summary>
    private MailAction NascMailAction(ServiceDocumentListDto document, ServiceLineListDto line)
    {
        // A year of 1900 or earlier counts as never sent, the same unset-date rule as the exit
        // forms.
        bool stamped = document.ExitLetterSentDate is { } sent && sent.Year > 1900;

        return new MailAction("Email the NASC",
            stamped
                ? "The exit records the letter as sent. Open the mail again if it needs re-sending."
                : "Opens the exit email in your mail program, addressed to the NASC. Send it before you approve.",
            drafter => NascExitEmailAsync(drafter, line, stamped));
    }

    private Task<(string Message, string Kind)> NascExitEmailAsync(EvtaRel.UI.Services.IMailDrafter drafter, ServiceLineListDto line, bool stamped) =>
        new ExitMail { editor = this, line = line, stamped = stamped }.DraftAsync(drafter);
}
