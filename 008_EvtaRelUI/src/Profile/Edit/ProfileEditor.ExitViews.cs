/*
 * Builds the read-only view of a service exit document. It adds headings, locked fields and notes
 * to Items. Which rows appear depends on the document's flags (transfer, added in error, declined)
 * and on the line's state (exit pending, ended). BuildExitDecision then chooses which primary and
 * secondary actions to offer, from the user's permissions and the same state. Most actions are
 * stored as scope strings like "withdrawexit:{id}", and one is stored as a direct async delegate.
 * Notices take a shorter path through BuildNoticeView. The file also tracks whether an open
 * element has popped out into its own window, and holds small converters and fixed option lists
 * used by forms.
 */
using System.Text.Json;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Services;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// Any exception from the awaited read becomes null, so callers cannot tell a failed read from
    /// a genuine null result.
    /// </summary>
    internal static async Task<T?> OrNull<T>(Task<T?> read) where T : class { try { return await read; } catch { return null; } }

    internal static string? YesNoText(bool flag) { if (!flag) return "No"; return "Yes"; }
    /// <summary>
    /// Only the exact, case-sensitive "Yes" or "No" map to a bool. Anything else, including no
    /// selection, gives null.
    /// </summary>
    internal static bool? YesNoValue(SelectField field) => field.Selected switch { "Yes" => true, "No" => false, _ => null };
    /// <summary>
    /// Only JsonException is caught. Malformed JSON gives null, and so does the JSON literal null.
    /// </summary>
    internal static SavePersonNoteRequest? ReadNoteRequest(string json) { try { return JsonSerializer.Deserialize<SavePersonNoteRequest>(json); } catch (JsonException) { return null; } }

    /// <summary>
    /// A null or empty value shows "Not recorded". A whitespace-only value is kept as it is.
    /// </summary>
    internal static LockedField RecordedField(string label, string value) => new(label, value is { Length: > 0 } ? value : "Not recorded");

    internal static LockedField RecordedLine(string label, string value) => new(label, value is { Length: > 0 } ? value : "Not recorded");

    /// <summary>
    /// Returns null when the address is blank or whitespace. Otherwise the result comes from
    /// TaxiRules.TypedPlace.
    /// </summary>
    internal static string? PlaceText(TextField name, AddressField address) => string.IsNullOrWhiteSpace(address.Value) ? null : TaxiRules.TypedPlace(name.Blank, address.Value);

    private void BuildExitView(UserDetailDto user, ServiceDocumentListDto document, ServiceLineListDto line)
    {
        // Notices return straight away, so none of the exit layout below is added for them.
        if (document.IsExitNotice) { BuildNoticeView(user, document, line); return; }
        IsWide = true;
        SetHead("Service exit", $"{FundingText.Day(document.EndDate)} on {LineLabel(line)}.", null);
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        Items.Add(new FieldRow(new LockedField("Document type", "Service exit")));

        Items.Add(new GroupHead("What ended"));
        Items.Add(new FieldRow(new LockedField("What is happening",
            document.IsTransfer ? ProfileEditor.ExitBranchTransfer : document.IsAddedInError ? ProfileEditor.ExitBranchError : ProfileEditor.ExitBranchEnding)));
        if (document.IsAddedInError)
        {
            // Prose is set only when real notes exist, so the placeholder text is not styled as
            // prose.
            Items.Add(new FieldRow(new LockedField("What was wrong", document.Notes is { Length: > 0 } m ? m : "Not recorded") { Prose = document.Notes is { Length: > 0 } }));
            Items.Add(new FieldRow(new LockedField("Exit letter sent", "Not needed")));
        }
        if (document.IsTransfer) Items.Add(new FieldRow(new LockedField("Transferred to", document.SuccessorLabel is { Length: > 0 } p ? p : "Another service line")));
        if (!document.IsAddedInError)
            Items.Add(new FieldRow(new LockedField("Last day of service", FundingText.Day(document.EndDate))));
        // A received date is shown only when the document has one and the exit was not added in
        // error.
        if (document.HasReceivedDate && !document.IsAddedInError)
            Items.Add(new FieldRow(ReceivedFromNasc(document, line)));
        Items.Add(new FieldRow(EnteredField(document)));

        if (!document.IsAddedInError)
        {
            // Transfers get a "The handover" heading and no Reason row. Other exits get a "Reason"
            // heading.
            Items.Add(new GroupHead(document.IsTransfer ? "The handover" : "Reason"));
            if (!document.IsTransfer)
                Items.Add(new FieldRow(new LockedField("Reason", document.ReasonForExit is { } r ? Humanize(r.ToString()) : "Not recorded")));
            Items.Add(new FieldRow(new LockedField("Comments", document.Notes is { Length: > 0 } ? document.Notes : "Not recorded") { Prose = document.Notes?.Length > 0 }));

            Items.Add(new GroupHead("Outcomes"));
            // If no outcomes were entered while the exit is still pending, the prompt appears only
            // when OutcomesRule, given null outcomes, returns a value. Otherwise the row reads
            // "Not recorded".
            Items.Add(new FieldRow(new LockedField("Outcomes achieved", document.OutcomesAchieved is { Length: > 0 } oa ? oa : line.IsExitPending && ServiceExitRules.OutcomesRule(document.ReasonForExit, null) is not null ? "Not filled in yet. Needed before this exit is approved." : "Not recorded") { Prose = document.OutcomesAchieved?.Length > 0 }));
            // The NASC group appears only for a finished exit that is neither a transfer nor
            // declined.
            if (!document.IsTransfer && !line.IsExitPending && !document.IsDeclined)
            {
                Items.Add(new GroupHead("The NASC"));
                // Joins the coordinator and name that are not blank. For example, "Ann" and
                // "North" give "Ann, North". If both are blank the result is empty and no " · "
                // suffix is added.
                var via = string.Join(", ", new[] { line.NascCoordinator, line.NascName }.Where(s => !string.IsNullOrWhiteSpace(s)));
                Items.Add(new FieldRow(new LockedField("Exit letter sent",
                    document.ExitLetterSentDate is { } d && d.Year > 1900
                        ? ProfileEditor.Stamp(d) + (via.Length > 0 ? $" · {via}" : string.Empty)
                        : "Not recorded")));
            }
            // The NASC mail action is offered only to approvers, and only while a non-transfer
            // exit is still pending.
            if (!document.IsTransfer && line.IsExitPending && CanApproveExits)
                Items.Add(NascMailAction(document, line));
        }

        // Marks an error exit that is not pending, not declined and has no real processed date.
        // Such an exit skips the Approval group, yet its actions are still chosen as if it were
        // approved.
        var neither = document.IsAddedInError && !line.IsExitPending && !document.IsDeclined && document.ProcessedDate is not { Year: > 1900 };
        if (!document.IsTransfer && !neither)
        {
            // A decline counts only while the line is neither pending nor ended. For example,
            // IsDeclined with status Ended gives decided false and approved true.
            var decided = document.IsDeclined && !line.IsExitPending && line.Status != ServiceLineStatus.Ended;
            var approved = !line.IsExitPending && !decided;
            Items.Add(new GroupHead("Approval"));
            // This is false only when the exit is declined, the user can approve exits and the
            // user did not submit it.
            var pending = !decided || !CanApproveExits || SubmittedIt(document);
            // The hint appears for non-administrators on an exit that is not approved, whose line
            // has not ended and which is outside the delete window. They must also hold the edit
            // and withdraw rights, and pending must be true.
            var resubmittable = !approved && line.Status != ServiceLineStatus.Ended && CanEditRecords && CanWithdrawExits
                && !IsAdministrator && !document.IsWithinDeleteWindow && pending;
            if (!approved)
                Items.Add(new FieldRow(new LockedField("Submitted by", SubmittedText(document),
                    resubmittable ? "More than 7 days since it was sent and since its last day, so only an administrator can withdraw it now." : null)));
            if (approved)
                Items.Add(new FieldRow(new LockedField("Approved", ApprovedText(document))));
            else if (decided)
            {
                Items.Add(new FieldRow(new LockedField("Declined", DeclinedText(document))));
                Items.Add(new FieldRow(new LockedField("Why", document.DeclineReason is { Length: > 0 } w ? w : "Not recorded") { Prose = document.DeclineReason?.Length > 0 }));
            }
            else
            {
                Items.Add(new FieldRow(new LockedField("Waiting on", WaitingOnText(document))));
                if (DepositStopLine(document) is { } held)
                    Items.Add(new NoteLine(held, "warn"));
            }

            // The decision receives the same approved and decided values, so the offered actions
            // match the state shown above.
            BuildExitDecision(user, document, line, approved, decided);
        }
        else if (neither)
            BuildExitDecision(user, document, line, true, false);

        // A files item is always added last, whatever branch ran above.
        AddFilesItem(document.Id, ProfileEditor.ServiceDocumentEntity, ProfileEditor.ServiceDocumentCategory,
            null, "Files", "Nothing is attached to this exit.", "Attach a file",
            true, null, false, null);
    }

    private void BuildNoticeView(UserDetailDto user, ServiceDocumentListDto document, ServiceLineListDto line)
    {
        IsWide = true;
        SetHead("Service exit", $"{FundingText.Day(document.EndDate)} on {LineLabel(line)}.", null);
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        Items.Add(new FieldRow(new LockedField("Document type", "Service exit")));

        Items.Add(new GroupHead("What ended"));
        Items.Add(new FieldRow(new LockedField("Last day of service", FundingText.Day(document.EndDate))));
        Items.Add(new FieldRow(ReceivedFromNasc(document, line)));
        Items.Add(new FieldRow(EnteredField(document)));
        // A notice always shows the same waiting text, whatever its state.
        Items.Add(new FieldRow(new LockedField("Waiting on", "A service manager, to complete the exit")));

        AddFilesItem(document.Id, ProfileEditor.ServiceDocumentEntity, ProfileEditor.ServiceDocumentCategory,
            null, "Files", "Nothing is attached to this cancellation.", "Attach a file",
            true, null, false, null);

        // Completion is offered only while the line is neither ended nor pending an exit, and only
        // to users who can both exit services and edit records.
        if (CanExitServices && CanEditRecords && line.Status != ServiceLineStatus.Ended && !line.IsExitPending)
        {
            ViewActLabel = "Complete the exit";
            ViewActTitle = "Write the reason and outcomes, and send the exit to a general manager";
            // This scope is keyed by the line, not the document, the same as "Correct it" below.
            _viewActScope = $"addexit:{line.Id}";
        }

        // MayWithdrawNotice alone decides whether a notice can be withdrawn.
        if (MayWithdrawNotice(user, document, line))
        {
            ViewSecondaryLabel = "Withdraw";
            ViewSecondaryScope = $"withdrawnotice:{document.Id}";
            ViewSecondaryTitle = "Take this notice back — the line stays as it is, and the notice and its file are deleted";
        }
    }

    void BuildExitDecision(UserDetailDto user, ServiceDocumentListDto document, ServiceLineListDto line, bool approved, bool declined)
    {
        // Every withdraw offer below requires that the line does not reopen under an ended client.
        var earlier = !ReopensUnderEndedClient(user, line);
        if (approved)
        {
            // Non-administrators can withdraw an approved exit only inside the delete window.
            if (earlier && CanEditRecords && CanWithdrawExits && (IsAdministrator || document.IsWithinDeleteWindow))
            {
                ViewSecondaryLabel = "Withdraw";
                ViewSecondaryScope = $"withdrawexit:{document.Id}";
                ViewSecondaryTitle = IsAdministrator ? "Approved already — an administrator can still take it back, after a warning" : "Approved already. It can be taken back until 7 days after its last day, after a warning";
            }
            // Approved exits never get a primary action.
            return;
        }
        if (declined)
        {
            // && binds tighter than ||. So this returns for an approver who did not submit the
            // exit, or for anyone lacking the edit or exit-services right.
            if (CanApproveExits && !SubmittedIt(document) || !CanEditRecords || !CanExitServices) return;
            ViewActLabel = "Correct it";
            ViewActTitle = "Reopen the exit with its values, correct it and send it again";
            _viewActScope = $"addexit:{line.Id}";
            if (earlier && CanWithdrawExits && (IsAdministrator || document.IsWithinDeleteWindow))
            {
                ViewSecondaryLabel = "Withdraw";
                ViewSecondaryScope = $"withdrawexit:{document.Id}";
                ViewSecondaryTitle = "Take this exit back — the line stays as it is and the exit is deleted";
            }
            return;
        }
        if (CanApproveExits)
        {
            ViewActLabel = "Approve the exit";
            // An error exit with no deposit stop line is approved at once through the API, with no
            // form. The delegate returns null on success, and whatever Said gives for the
            // exception on failure.
            if (document.IsAddedInError && DepositStopLine(document) is null)
            {
                ViewActTitle = "The line ends on approval. The NASC is not told: it never agreed this service";
                _viewAct = async () =>
                {
                    try
                    {
                        var result = await _apiClient.ApproveServiceLineExitAsync(line.Id,
                            new ApproveExitRequest { ExitDocumentId = document.Id });
                        NoteLastLine(result);
                        return null;
                    }
                    catch (Exception ex) { return Said(ex); }
                };
            }
            else
            {
                // The title is checked in order: a deposit stop line first, then the outcomes rule
                // with the current outcomes, then the default text.
                ViewActTitle = DepositStopLine(document) is not null ? "Money is left on the client's deposit. Approving states it first"
                    : ServiceExitRules.OutcomesRule(document.ReasonForExit, document.OutcomesAchieved) is not null ? "Approving asks for Outcomes achieved and the day the exit letter went to the NASC"
                    : "Approving records the day the exit letter went to the NASC";
                _viewActScope = $"approveexit:{document.Id}";
            }
            // Decline is offered only while the status is exactly PendingExit. Decline takes the
            // secondary slot, so withdraw moves to ViewWithdrawScope. The return skips the
            // withdraw rules below.
            if (line.Status == ServiceLineStatus.PendingExit && CanExitServices)
            {
                ViewSecondaryLabel = "Decline";
                ViewSecondaryScope = $"declineexit:{document.Id}";
                ViewSecondaryTitle = "Send the exit back to the person who submitted it, with your reason";
                if (earlier && CanEditRecords && CanWithdrawExits && (IsAdministrator || document.IsWithinDeleteWindow))
                {
                    ViewWithdrawScope = $"withdrawexit:{document.Id}";
                    ViewWithdrawTitle = "Take this exit back. The line returns to how it was and the exit is deleted.";
                }
                return;
            }
        }

        // Reached by non-approvers, and by approvers whose line is not PendingExit. On an ended
        // line, only administrators with the edit and exit-services rights may withdraw, and no
        // delete window applies.
        if (line.Status == ServiceLineStatus.Ended)
        {
            if (earlier && IsAdministrator && CanEditRecords && CanExitServices)
            {
                ViewSecondaryLabel = "Withdraw";
                ViewSecondaryScope = $"withdrawexit:{document.Id}";
                ViewSecondaryTitle = "The old system ended this line without an approval. An administrator can still take the exit back, after a warning";
            }
            return;
        }
        // Otherwise the usual rule applies: the edit and withdraw rights, plus administrator or
        // inside the delete window.
        if (earlier && CanEditRecords && CanWithdrawExits && (IsAdministrator || document.IsWithinDeleteWindow))
        {
            ViewSecondaryLabel = "Withdraw";
            ViewSecondaryScope = $"withdrawexit:{document.Id}";
            ViewSecondaryTitle = "Take this exit back — the line returns to how it was and the exit is deleted";
        }
    }

    /// <summary>
    /// Set true by MoveToWindow and false by LeaveWindow.
    /// </summary>
    public bool InWindow { get; private set; }

    /// <summary>
    /// Whether the open element may pop out of the modal into its own window.
    /// </summary>
    public bool CanPopOut => IsOpen
        && !InWindow
        && PopsOut(_scope)
        && !IsConfirming && !IsSaving && !IsAskingToSave && !IsChecking && !IsFileBlocked;

    /// <summary>
    /// An ordinal, case-sensitive prefix check, so only scopes starting with exactly "addclaim:"
    /// pop out.
    /// </summary>
    public static bool PopsOut(string scope)
        => scope.StartsWith("addclaim:", StringComparison.Ordinal);

    /// <summary>
    /// True while an element stays open in its own window.
    /// </summary>
    public bool BusyInWindow => IsOpen && InWindow;

    /// <summary>
    /// Pop the element out of the modal once it is open.
    /// </summary>
    /// <returns>Whether it happened; callers leave the modal alone on false.</returns>
    public bool MoveToWindow()
    {
        // Refuses whenever the element is closed, already in a window, has a scope that does not
        // pop out, or has a confirm, save, check or file block in progress.
        if (!CanPopOut) return false;
        InWindow = true;
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// Take it back out, into the modal. An element with nothing unsaved and nothing
    /// pending is closed instead.
    /// </summary>
    public void LeaveWindow()
    {
        if (!InWindow) return;
        InWindow = false;
        // An element with nothing unsaved and no prompt or check pending is handed to
        // RequestClose. Changed is not raised here on that path.
        if (IsOpen && !IsDirty && !IsConfirming && !IsAskingToSave && !IsChecking) { RequestClose(); return; }
        Changed?.Invoke();
    }

    static readonly AlertType[] AlertKinds = [AlertType.Allergy, AlertType.Medical, AlertType.Behavioural, AlertType.Safety, AlertType.ContactRestriction, AlertType.Deescalation, AlertType.Risk, AlertType.Other];
    static readonly string[] YesNo = ["Yes", "No"];
    /// <summary>
    /// ArrivalLabels and ArrivalMethods line up by index, so "Direct credit" pairs with
    /// DirectCredit. Reordering one array means reordering the other.
    /// </summary>
    static readonly string[] ArrivalLabels = ["Direct credit", "Cash", "Cheque", "Something else"];
    static readonly FundsArrivalMethod[] ArrivalMethods = [FundsArrivalMethod.DirectCredit, FundsArrivalMethod.Cash, FundsArrivalMethod.Cheque, FundsArrivalMethod.Other];
    static readonly DepositExitOutcome[] ExitOutcomes = [DepositExitOutcome.RefundedToClient, DepositExitOutcome.TransferredToAnotherProvider, DepositExitOutcome.RetainedByWrittenAgreement];
    /// <summary>
    /// Kept in this fixed order rather than the enum's declaration order.
    /// </summary>
    internal static readonly ReasonForExit[] ExitReasons =
        [ReasonForExit.OutcomesAchieved, ReasonForExit.MovedOutOfRegion, ReasonForExit.NotEngaging,
         ReasonForExit.ServiceNoLongerMeetsTheNeeds, ReasonForExit.ChangeOfProviders, ReasonForExit.NotHappyWithService,
         ReasonForExit.ClientDeath, ReasonForExit.NotTheRightService, ReasonForExit.CancelledByClient];
    static readonly AllergySeverity[] SeverityValues =
        [AllergySeverity.Mild, AllergySeverity.Moderate, AllergySeverity.Severe, AllergySeverity.LifeThreatening];
    /// <summary>
    /// Maps a file extension to a MIME type, ignoring case, so ".PDF" matches ".pdf".
    /// </summary>
    static readonly Dictionary<string, string> DroppedTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".pdf"] = "application/pdf",
        [".png"] = "image/png",
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".doc"] = "application/msword",
        [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        [".eml"] = "message/rfc822",
        [".msg"] = "application/vnd.ms-outlook"
    };
    /// <summary>
    /// Humanised names in the enum's declaration order, worked out once when the class is first
    /// used.
    /// </summary>
    static readonly string[] ProficiencyNames = Enum.GetValues<ProficiencyLevel>()
        .Select(Humanise).ToArray();
    /// <summary>
    /// Each entry pairs an entry type with its label, the prompt to show and a sample answer.
    /// </summary>
    static readonly (MyPlanJournalEntryType Type, string Label, string Prompt, string Example)[] JournalTypes =
    [
        (MyPlanJournalEntryType.Progress, "Progress", "What they were able to do or improve", "For example: completed the task with minimal prompting and showed more independence."),
        (MyPlanJournalEntryType.Barrier, "Barrier", "What made it hard to work towards the goal today", "For example: felt anxious during the session and chose to stop early."),
        (MyPlanJournalEntryType.Reflection, "Reflection", "What you noticed about their engagement, behaviour or response", "For example: more engaged in the afternoon routine and responded well to visual prompts."),
        (MyPlanJournalEntryType.Celebration, "Celebration", "A positive achievement or milestone", "For example: completed the activity on their own and was proud of it.")
    ];
    static readonly IReadOnlyList<string> PoliceCheckOptions =
        ["Not recorded", "Valid", "Expired", "Pending"];
    static readonly PaymentInformationType[] SelfTypes = [PaymentInformationType.ReimbursementAccount, PaymentInformationType.DefaultAccount];
    static readonly Frequency[] PayFrequencies = [Frequency.Hourly, Frequency.Weekly, Frequency.Fortnightly];
    public static readonly IReadOnlyList<string> PersonDocumentTypes =
        [".pdf", ".doc", ".docx", ".odt", ".xls", ".xlsx", ".xlsm", ".xlsb", ".csv", ".txt",
         ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp"];
    /// <summary>
    /// Every category except Other, in declaration order.
    /// </summary>
    static readonly PurchaseCategory[] PurchaseCategories =
        Enum.GetValues<PurchaseCategory>().Where(c => c != PurchaseCategory.Other).ToArray();
    static readonly PurchaseFrequency[] PurchaseFrequencies = Enum.GetValues<PurchaseFrequency>();
    /// <summary>
    /// Every relationship type except Unspecified.
    /// </summary>
    static readonly RelationshipType[] RelationshipOptions =
        Enum.GetValues<RelationshipType>().Where(r => r != RelationshipType.Unspecified).ToArray();
    static readonly AuthorisationShape DefaultShape = new(false, true, true, true);

    private sealed partial record CredentialForm(
        TextField? Reference = null,
        SelectField? LicenceClass = null,
        SelectField? Outcome = null,
        DateField? Checked = null,
        DateField? Expires = null,
        DateField? Issued = null,
        SelectField? Country = null,
        SelectField? DocumentType = null,
        SelectField? Status = null,
        TextField? BirthCertificateNumber = null);
}
