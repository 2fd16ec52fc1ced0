/*
 * Sorts calling members into write families and answers lookups by member name or by family id.
 * Three static tables are the source: tuples that tie a member to a family id and a category, a
 * list of members that are known but have no family, and the family descriptors in display order.
 * When the type initializes, the descriptors become an id lookup. The two member tables are merged
 * into one member lookup whose entries point at the shared family objects. Both lookups are
 * ordinal, so they are case-sensitive. A bad table, such as a duplicate member, a duplicate id or
 * an unknown family id, makes the type fail when it is first used, not at lookup time.
 */
namespace Raldalio.Client.Offline;

using System.Collections.Frozen;

/// <summary>
/// Every write family, with the calling members mapped to it.
/// </summary>
/// <remarks>
/// Mapped traces the caller to one family. Unmapped is not a failure but a finding:
/// the caller might fit no family, or the map might be incomplete.
/// </remarks>
public static class WriteFamilyRegistry
{
    /// <summary>
    /// Each tuple gives a member name, the id of its family and the member's own category. The
    /// category is kept per member and can differ from its family's category: RemoveTeamMemberAsync
    /// is T, while family P11 is P. Every family id used here must exist in FamilyList, because
    /// ByMember resolves it with the ById indexer, and a missing id throws KeyNotFoundException
    /// during type initialization. A member name may appear only once across this array and
    /// UnmappedList together. A repeat makes ToFrozenDictionary throw. The order of tuples within a
    /// family does not affect any lookup.
    /// </summary>
    private static readonly (string Member, string Family, WriteCategory Category)[] MappedList =
    [
        // --- P01: Add person ---
        ("CreateUserAsync", "P01", WriteCategory.P), ("LinkNewStaffAsync", "P01", WriteCategory.P),

        // --- P02: Profile fields ---
        ("UpdateUserAsync", "P02", WriteCategory.M),

        // --- P08: Licensing and compliance ---
        ("UpdateStaffLicensingComplianceAsync", "P08", WriteCategory.M),

        // --- P09: Photo ---
        ("DeleteUserPhotoAsync", "P09", WriteCategory.M), ("UploadUserPhotoAsync", "P09", WriteCategory.M),

        // --- P11: Team membership from a profile ---
        ("AddTeamMemberAsync", "P11", WriteCategory.P), ("RemoveTeamMemberAsync", "P11", WriteCategory.T), ("SetPrimaryTeamAsync", "P11", WriteCategory.P),

        // --- P12: Alerts ---
        ("UpdateUserAlertsAsync", "P12", WriteCategory.M),

        // --- P13: Contact add and edit ---
        ("SaveContactsAsync", "P13", WriteCategory.M), 

        // --- P15: Meeting-place edit ---
        ("UpdateMeetingPlaceAsync", "P15", WriteCategory.M), 

        // --- P16: Meeting-place add, remove, replace home ---
        ("CreateMeetingPlaceAsync", "P16", WriteCategory.T), ("DeleteMeetingPlaceAsync", "P16", WriteCategory.T),

        // --- P17: Access codes ---
        ("RevealAccessCodeAsync", "P17", WriteCategory.O), ("SaveAccessCodesAsync", "P17", WriteCategory.P),

        // --- P18: Record-access requests and reasons ---
        ("GiveAccessReasonAsync", "P18", WriteCategory.O), ("GiveBackAccessAsync", "P18", WriteCategory.T), ("SendAccessRequestAsync", "P18", WriteCategory.O), ("WithdrawAccessRequestAsync", "P18", WriteCategory.T),

        // --- P19: Termination request and confirm ---
        ("ConfirmTerminationAsync", "P19", WriteCategory.T), ("RequestTerminationAsync", "P19", WriteCategory.T),

        // --- P20: Termination cancel and rehire ---
        ("CancelTerminationAsync", "P20", WriteCategory.P), ("RehireAsync", "P20", WriteCategory.P),

        // --- P21: Client exit service ---
        ("ExitClientServiceAsync", "P21", WriteCategory.T), 

        // --- P22: Person note add ---
        ("CreatePersonNoteAsync", "P22", WriteCategory.A), 

        // --- P23: Person note edit ---
        ("UpdatePersonNoteAsync", "P23", WriteCategory.M), 

        // --- P24: Person note delete ---
        ("DeletePersonNoteAsync", "P24", WriteCategory.P), 

        // --- P25: Journal decisions ---
        ("ApproveJournalsAsync", "P25", WriteCategory.T), ("ReturnJournalAsync", "P25", WriteCategory.T), ("UndoJournalDecisionAsync", "P25", WriteCategory.T), ("HoldBackJournalAsync", "P25", WriteCategory.T),

        // --- P26: Pins ---
        ("PinJournalAsync", "P26", WriteCategory.A), ("PinNoteAsync", "P26", WriteCategory.A),

        // --- P27: Reminders ---
        ("AddMyReminderAsync", "P27", WriteCategory.A), ("ClearMyReminderAsync", "P27", WriteCategory.T), ("DoneMyReminderAsync", "P27", WriteCategory.T), ("UpdateMyReminderAsync", "P27", WriteCategory.M),

        // --- P28: Assessment start ---
        ("StartPlanAssessmentAsync", "P28", WriteCategory.T), 

        // --- P29: Assessment save ---
        ("SavePlanAssessmentAsync", "P29", WriteCategory.M), 

        // --- P30: Assessment workflow ---
        ("FinalizePlanAssessmentAsync", "P30", WriteCategory.T), ("HoldPlanAssessmentAsync", "P30", WriteCategory.T), ("LivenPlanAssessmentAsync", "P30", WriteCategory.T), ("ReviewPlanAssessmentAsync", "P30", WriteCategory.T), ("SubmitPlanAssessmentAsync", "P30", WriteCategory.T),

        // --- P31: Assessment discard ---
        ("DiscardPlanAssessmentAsync", "P31", WriteCategory.P), 

        // --- P32: Assessment lock ---
        ("HeartbeatPlanAssessmentAsync", "P32", WriteCategory.O), ("ReleasePlanAssessmentAsync", "P32", WriteCategory.O),

        // --- P33: Plan assists by Claude ---
        ("AdjustPlanTextAsync", "P33", WriteCategory.O), ("CheckPlanNotesAsync", "P33", WriteCategory.O), ("DraftPlanAboutMeAsync", "P33", WriteCategory.O), ("DraftPlanDomainAsync", "P33", WriteCategory.O), ("DraftPlanFromWriteUpAsync", "P33", WriteCategory.O), ("DraftPlanObjectiveAsync", "P33", WriteCategory.O), ("DraftPlanRiskAsync", "P33", WriteCategory.O),

        // --- P34: Service line add ---
        ("CreateServiceLineAsync", "P34", WriteCategory.T), 

        // --- P35: Service line edit ---
        ("UpdateServiceLineAsync", "P35", WriteCategory.M), 

        // --- P36: Service line delete ---
        ("DeleteServiceLineAsync", "P36", WriteCategory.P), 

        // --- P38: Exit decisions ---
        ("ApproveServiceLineExitAsync", "P38", WriteCategory.T), ("DeclineServiceLineExitAsync", "P38", WriteCategory.T),

        // --- P39: Service authorisations ---
        ("CreateServiceDocumentAsync", "P39", WriteCategory.P), ("DeleteServiceDocumentAsync", "P39", WriteCategory.P), ("UpdateServiceDocumentAsync", "P39", WriteCategory.P),

        // --- P40: Overlap resolve ---
        ("ResolveServiceOverlapAsync", "P40", WriteCategory.P), 

        // --- P41: Rates and admin percentages ---
        ("AddAdminPercentageAsync", "P41", WriteCategory.P), ("DeleteAdminPercentageAsync", "P41", WriteCategory.P), ("SetServiceLineRatesAsync", "P41", WriteCategory.P), ("SetServicesPurchasedAsync", "P41", WriteCategory.P),

        // --- P42: Planned purchases and services purchased ---
        ("CreatePlannedPurchaseAsync", "P42", WriteCategory.P), ("UpdatePlannedPurchaseAsync", "P42", WriteCategory.P),

        // --- P43: Claim entry ---
        ("CheckDraftClaimAsync", "P43", WriteCategory.P), ("CreateClaimAsync", "P43", WriteCategory.P),

        // --- P44: Claim edit ---
        ("UpdateClaimAsync", "P44", WriteCategory.T), ("SaveAgencyRosterCheckAsync", "P44", WriteCategory.T), ("DeleteAgencyRosterCheckAsync", "P44", WriteCategory.T),

        // --- P45: Claim delete and credit ---
        ("CreditClaimAsync", "P45", WriteCategory.P), ("DeleteClaimAsync", "P45", WriteCategory.P),

        // --- P46: Claim read-report answers ---
        ("ReportClaimReadAsync", "P46", WriteCategory.A), ("SetClaimReadAnswersFromClaimAsync", "P46", WriteCategory.A),

        // --- P47: Deposits and refunds ---
        ("CreateReceiptAsync", "P47", WriteCategory.P), ("RecordDepositAsync", "P47", WriteCategory.P), ("RecordDepositExitDecisionAsync", "P47", WriteCategory.P), ("RefundDepositAsync", "P47", WriteCategory.P),

        // --- P48: Payee arrangements ---
        ("CreatePaymentArrangementAsync", "P48", WriteCategory.P), ("SetPaymentArrangementArchivedAsync", "P48", WriteCategory.P), ("UpdatePaymentArrangementAsync", "P48", WriteCategory.P),

        // --- P49: Documents ---
        ("DeleteDocumentAsync", "P49", WriteCategory.P), ("UploadDocumentAsync", "P49", WriteCategory.A),

        // --- P50: Agreement generate ---
        ("GenerateAgreementAsync", "P50", WriteCategory.P), 

        // --- P51: Agreement publish ---
        ("PublishAgreementAsync", "P51", WriteCategory.T), 

        // --- P52: Agreement legal acts ---
        ("DiscardAgreementDraftAsync", "P52", WriteCategory.P), ("FinaliseAgreementAsync", "P52", WriteCategory.P), ("RebuildAgreementGroupAsync", "P52", WriteCategory.P), ("RemoveAgreementSignatureAsync", "P52", WriteCategory.P), ("SignAgreementAsync", "P52", WriteCategory.P), ("SignAgreementForPersonAsync", "P52", WriteCategory.P), ("UnlockAgreementAsync", "P52", WriteCategory.P),

        // --- P53: NASC submission ---
        ("ReopenAgreementSubmissionAsync", "P53", WriteCategory.T), ("SaveAgreementMailWordingAsync", "P53", WriteCategory.M), ("SendAgreementToNascAsync", "P53", WriteCategory.P),

        // --- P54: Hazard assessment ---
        ("ConfirmHazardAssessmentAsync", "P54", WriteCategory.T), ("SaveHazardAssessmentAsync", "P54", WriteCategory.T),

        // --- P55: Profile medication checks ---
        ("CheckMedicationLineAsync", "P55", WriteCategory.A), ("ReviewMedicineAsync", "P55", WriteCategory.A), ("MarkMedicineCriticalAsync", "P55", WriteCategory.A),

        // --- P56: Staff review moves ---
        ("ApproveStaffReviewAsync", "P56", WriteCategory.T), ("OpenStaffReviewAsync", "P56", WriteCategory.T), ("RecordStaffReviewOnPaperAsync", "P56", WriteCategory.T), ("RemoveStaffReviewAsync", "P56", WriteCategory.T), ("RemoveStaffReviewFileAsync", "P56", WriteCategory.T), ("ReturnStaffReviewAsync", "P56", WriteCategory.T), ("SendStaffReviewAsync", "P56", WriteCategory.T), ("SetStaffReviewMeetingAsync", "P56", WriteCategory.T), ("TakeBackStaffReviewAsync", "P56", WriteCategory.T),

        // --- P57: Staff review signing ---
        ("AddStaffReviewFileAsync", "P57", WriteCategory.P), ("FileStaffReviewSignedCopyAsync", "P57", WriteCategory.P), ("SignStaffReviewAsync", "P57", WriteCategory.P),

        // --- P58: Training records ---
        ("AttachTrainingCertificateAsync", "P58", WriteCategory.A), ("CorrectTrainingRecordAsync", "P58", WriteCategory.M), ("DeleteTrainingRecordAsync", "P58", WriteCategory.T), ("FinishTrainingAsync", "P58", WriteCategory.T), ("ReadTrainingCertificateAsync", "P58", WriteCategory.O), ("RecordTrainingAsync", "P58", WriteCategory.A),

        // --- P59: Journal entry add ---
        ("CreateJournalAsync", "P59", WriteCategory.A), 

        // --- the office pages ---

        // claims and the money
        ("ConfirmClaimsAsync", "O01", WriteCategory.T),
        ("HoldClaimAsync", "O03", WriteCategory.T),
        ("CorrectClaimAsync", "O04", WriteCategory.T),
        ("ReleaseClaimAsync", "O04", WriteCategory.T),
        ("ApplyCreditAsync", "O04", WriteCategory.T),
        ("RemoveCreditAsync", "O04", WriteCategory.T),
        ("DenyClaimAsync", "O05", WriteCategory.P),
        ("ReviewClaimAsync", "O06", WriteCategory.T),
        ("CreateAdjustmentAsync", "O07", WriteCategory.P),
        ("PayClaimInAdvanceAsync", "O07", WriteCategory.P),
        ("SetClaimReviewRuleAsync", "O07", WriteCategory.P),
        ("OpenDirectCreditAsync", "O08", WriteCategory.P),
        ("RunDirectCreditAsync", "O08", WriteCategory.P),
        ("UpdateDirectCreditAsync", "O08", WriteCategory.P),
        ("MakeBankFileAsync", "O09", WriteCategory.O),
        ("DecidePaymentFinanceAsync", "O10", WriteCategory.T),
        ("ReviewPaymentArrangementAsync", "O10", WriteCategory.T),
        ("CorrectPayeeContactAsync", "O11", WriteCategory.M),
        ("CorrectPaymentArrangementAsync", "O11", WriteCategory.P),
        ("UpdateProviderBankAsync", "O11", WriteCategory.P),
        ("UpdateProviderContactAsync", "O11", WriteCategory.M),
        ("UpdateProviderLegalAsync", "O11", WriteCategory.M),
        ("CheckClaimReadReportAsync", "O12", WriteCategory.O),
        ("MarkDocumentVerifiedAsync", "O12", WriteCategory.T),
        ("UpdateClaimReadReportAsync", "O12", WriteCategory.M),

        // invoicing and payroll
        ("CommitGenerationAsync", "O13", WriteCategory.P),
        ("DiscardInvoiceDraftAsync", "O14", WriteCategory.P),
        ("GenerateInvoiceRunAsync", "O14", WriteCategory.P),
        ("InvoiceRunAsync", "O14", WriteCategory.P),
        ("TopUpInvoiceRunAsync", "O14", WriteCategory.P),
        ("CatchUpInvoiceRunAsync", "O14", WriteCategory.P),
        ("WriteOffInvoiceLineAsync", "O14", WriteCategory.P),
        ("ExcludeInvoiceLineAsync", "O15", WriteCategory.T),
        ("BankInvoiceLineForTopUpAsync", "O15", WriteCategory.T),
        ("AddInvoiceLineToInvoiceAsync", "O15", WriteCategory.T),
        ("MoveEndedServiceShiftsAsync", "O15", WriteCategory.T),
        ("PutBackInvoiceLineAsync", "O15", WriteCategory.T),
        ("WriteOffBankedHoursAsync", "O15", WriteCategory.T),
        ("CalculatePayRunLeaveAsync", "O16", WriteCategory.P),
        ("ClosePayRunAsync", "O16", WriteCategory.P),
        ("DeclinePayQueryAsync", "O16", WriteCategory.P),
        ("FixPayRunLeaveAsync", "O16", WriteCategory.P),
        ("ImportPayRatesAsync", "O16", WriteCategory.P),
        ("PayRunKeyLateAsync", "O16", WriteCategory.P),
        ("PayRunPayCashOutsAsync", "O16", WriteCategory.P),
        ("PayRunPayExpensesAsync", "O16", WriteCategory.P),
        ("ProcessPayRunLeaveAsync", "O16", WriteCategory.P),
        ("SetPayRateAsync", "O16", WriteCategory.P),
        ("SetPayrollDetailChangeEnteredAsync", "O16", WriteCategory.P),
        ("SetPayrollLockDateAsync", "O16", WriteCategory.P),
        ("SettlePayQueryAsync", "O16", WriteCategory.P),
        ("UndoPayRunLeaveFixAsync", "O16", WriteCategory.P),
        ("ApplyNewStaffAsync", "O17", WriteCategory.P),
        ("CheckNewStaffBankAsync", "O17", WriteCategory.P),
        ("CreateStaffFromFormAsync", "O17", WriteCategory.P),
        ("NotHiredAsync", "O17", WriteCategory.T),

        // --- mail and letters ---
        ("ReportCommsOutlookAsync", "O18", WriteCategory.A),
        ("SendCommsAsync", "O18", WriteCategory.P),
        ("StopCommsSendAsync", "O18", WriteCategory.T),
        ("TestCommsAsync", "O18", WriteCategory.P),
        ("AssistCommsLetterAsync", "O19", WriteCategory.O),
        ("SaveCommsLetterAsync", "O19", WriteCategory.M),
        ("SaveCommsLetterheadAsync", "O19", WriteCategory.M),
        ("SaveCommsSignatureAsync", "O19", WriteCategory.M),
        ("UploadCommsFileAsync", "O19", WriteCategory.M),
        ("ConfirmBroadcastAsync", "O20", WriteCategory.A),
        ("CreateCommsBroadcastAsync", "O20", WriteCategory.P),
        ("WithdrawCommsBroadcastAsync", "O20", WriteCategory.T),
        ("SetCommsOptOutAsync", "O21", WriteCategory.A),
        ("AddCommsDomainAsync", "O22", WriteCategory.P),
        ("CheckCommsDomainAsync", "O22", WriteCategory.P),
        ("RemoveCommsDomainAsync", "O22", WriteCategory.P),
        ("SaveCommsSenderAsync", "O22", WriteCategory.P),
        ("SaveCommsTextAccountAsync", "O22", WriteCategory.P),
        ("SaveInvitationWordingAsync", "O22", WriteCategory.P),
        ("TestInvitationWordingAsync", "O22", WriteCategory.P),
        ("PreviewComplaintFormAsync", "O23", WriteCategory.O),
        ("PreviewInviteAsync", "O23", WriteCategory.O),
        ("RevokeInviteAsync", "O23", WriteCategory.T),
        ("SendComplaintFormAsync", "O23", WriteCategory.P),
        ("SendInviteAgainAsync", "O23", WriteCategory.P),
        ("SendInviteAsync", "O23", WriteCategory.P),
        ("ApproveFormTemplateAsync", "O24", WriteCategory.P),
        ("SetFormsSendingAsync", "O24", WriteCategory.P),

        // --- forms ---
        ("StartFormAsync", "O25", WriteCategory.A),
        ("UploadFormDocumentAsync", "O25", WriteCategory.A),
        ("DiscardFormDraftAsync", "O26", WriteCategory.M),
        ("SaveFormAnswersAsync", "O26", WriteCategory.M),
        ("SaveFormDraftAsync", "O26", WriteCategory.M),
        ("SubmitFormAsync", "O27", WriteCategory.P),
        ("AcknowledgeFormQuizAsync", "O28", WriteCategory.T),
        ("AddFormActionAsync", "O28", WriteCategory.T),
        ("CheckFormChangeBankAsync", "O28", WriteCategory.T),
        ("CheckFormQuizAsync", "O28", WriteCategory.T),
        ("DecideFormAsync", "O28", WriteCategory.T),
        ("DecideFormCancellationAsync", "O28", WriteCategory.T),
        ("FormActionDoneAsync", "O28", WriteCategory.T),
        ("FormFeedbackAsync", "O28", WriteCategory.T),
        ("RaiseLinkedFormAsync", "O28", WriteCategory.T),
        ("ReplyFormAsync", "O28", WriteCategory.T),
        ("RequestFormCancellationAsync", "O28", WriteCategory.T),
        ("TakeFormQuizAgainAsync", "O28", WriteCategory.T),
        ("WithdrawFormAsync", "O28", WriteCategory.T),
        ("DiscardFormAsync", "O29", WriteCategory.P),
        ("LeftFormDraftAsync", "O29", WriteCategory.P),
        ("CreateFormTypeAsync", "O30", WriteCategory.P),
        ("PublishFormAsync", "O30", WriteCategory.P),

        // --- governance ---
        ("SaveGovMeetingAsync", "O31", WriteCategory.P),
        ("SaveGovResolutionAsync", "O32", WriteCategory.P),
        ("AddGovDocumentVersionAsync", "O33", WriteCategory.A),
        ("ApproveGovPolicyDraftAsync", "O33", WriteCategory.T),
        ("ArchiveGovPolicyAsync", "O33", WriteCategory.T),
        ("CeaseGovInterestAsync", "O33", WriteCategory.M),
        ("DeleteGovPolicyAsync", "O33", WriteCategory.T),
        ("DiscardGovPolicyDraftAsync", "O33", WriteCategory.T),
        ("DraftWholeGovPolicyAsync", "O33", WriteCategory.O),
        ("GovComplianceDoneAsync", "O33", WriteCategory.M),
        ("ImportGovPolicyAsync", "O33", WriteCategory.M),
        ("KeepGovImportAsDraftAsync", "O33", WriteCategory.T),
        ("LayOutGovPolicyAsync", "O33", WriteCategory.O),
        ("RestoreGovPolicyAsync", "O33", WriteCategory.T),
        ("ReviewGovRiskAsync", "O33", WriteCategory.A),
        ("SaveGovComplianceAsync", "O33", WriteCategory.M),
        ("SaveGovDocumentAsync", "O33", WriteCategory.M),
        ("SaveGovFinanceAsync", "O33", WriteCategory.M),
        ("SaveGovInterestAsync", "O33", WriteCategory.M),
        ("SaveGovPolicyDraftAsync", "O33", WriteCategory.M),
        ("SaveGovPolicyLogoAsync", "O33", WriteCategory.M),
        ("SaveGovPolicyProposalAsync", "O33", WriteCategory.T),
        ("SaveGovRiskAsync", "O33", WriteCategory.M),
        ("SendGovPolicyDraftAsync", "O33", WriteCategory.T),
        ("StartGovPolicyDraftAsync", "O33", WriteCategory.T),
        ("SuggestGovPolicyChangesAsync", "O33", WriteCategory.O),
        ("TidyGovPolicyLayoutAsync", "O33", WriteCategory.O),
        ("WriteGovPolicyLinesAsync", "O33", WriteCategory.O),
        ("TakeBackGovPolicyVersionAsync", "O33", WriteCategory.T),
        ("UploadGovernanceFileAsync", "O33", WriteCategory.M),
        ("UseGovPolicyProposalAsync", "O33", WriteCategory.T),
        ("AddGovActionUpdateAsync", "O34", WriteCategory.A),
        ("AddGovPlanUpdateAsync", "O34", WriteCategory.A),
        ("ApproveGovPlanAsync", "O34", WriteCategory.T),
        ("SaveGovActionAsync", "O34", WriteCategory.M),
        ("SaveGovPlanActionAsync", "O34", WriteCategory.M),

        // --- houses and residents ---
        ("AcknowledgeBriefingItemAsync", "O35", WriteCategory.A),
        ("AddHouseNoteAsync", "O35", WriteCategory.A),
        ("DeleteHouseNoteAsync", "O35", WriteCategory.P),
        ("SaveHouseNoteAsync", "O35", WriteCategory.M),
        ("AddHouseFundEntryAsync", "O36", WriteCategory.A),
        ("AddHouseFundReceiptAsync", "O36", WriteCategory.A),
        ("CorrectHouseFundEntryAsync", "O36", WriteCategory.A),
        ("RemoveHouseFundReceiptAsync", "O36", WriteCategory.A),
        ("RevealHouseFundReferenceAsync", "O36", WriteCategory.O),
        ("ReverseHouseFundEntryAsync", "O36", WriteCategory.A),
        ("SetUpHouseFundAsync", "O36", WriteCategory.P),
        ("AddHouseRoomAsync", "O37", WriteCategory.T),
        ("AssignHouseRoomAsync", "O37", WriteCategory.T),
        ("DeleteHouseRoomAsync", "O37", WriteCategory.T),
        ("SaveHouseRoomAsync", "O37", WriteCategory.T),
        ("UnassignHouseRoomAsync", "O37", WriteCategory.T),
        ("CorrectAbsenceAsync", "O38", WriteCategory.T),
        ("CorrectStayAsync", "O38", WriteCategory.T),
        ("DeleteAbsenceAsync", "O38", WriteCategory.T),
        ("ExitResidentAsync", "O38", WriteCategory.T),
        ("MarkAbsenceReturnedAsync", "O38", WriteCategory.T),
        ("MoveResidentAsync", "O38", WriteCategory.T),
        ("PlaceResidentAsync", "O38", WriteCategory.T),
        ("RecordAbsenceAsync", "O38", WriteCategory.T),
        ("RemoveStayAsync", "O38", WriteCategory.T),
        ("TickMoveInChecklistAsync", "O38", WriteCategory.T),
        ("AddHouseStaffAsync", "O39", WriteCategory.T),
        ("CloseHouseAsync", "O39", WriteCategory.T),
        ("CreateHouseAsync", "O39", WriteCategory.P),
        ("EndHouseStaffAsync", "O39", WriteCategory.T),
        ("ReopenHouseAsync", "O39", WriteCategory.T),
        ("SaveBriefingLookbackAsync", "O39", WriteCategory.M),
        ("SaveOrganisationNewStarterDaysAsync", "O39", WriteCategory.M),
        ("SaveOrganisationNotesLookbackAsync", "O39", WriteCategory.M),
        ("SaveHouseAddressAsync", "O39", WriteCategory.M),
        ("SaveHouseAsync", "O39", WriteCategory.M),
        ("SaveHouseTenancyAsync", "O39", WriteCategory.M),
        ("SetBriefingGateAsync", "O39", WriteCategory.M),
        ("SetBriefingNotesAsync", "O39", WriteCategory.M),
        ("SetEveryHouseAsync", "O39", WriteCategory.M),
        ("RevealHouseCodeAsync", "O40", WriteCategory.O),
        ("SaveHouseCodesAsync", "O40", WriteCategory.P),
        ("AddHouseAssetAsync", "O41", WriteCategory.M),
        ("AddHouseAssetEventAsync", "O41", WriteCategory.A),
        ("AddHouseBelongingAsync", "O41", WriteCategory.M),
        ("AddHouseBelongingEventAsync", "O41", WriteCategory.A),
        ("DeleteHouseAssetEventAsync", "O41", WriteCategory.T),
        ("DeleteHouseBelongingEventAsync", "O41", WriteCategory.T),
        ("RemoveHouseAssetAsync", "O41", WriteCategory.T),
        ("RemoveHouseBelongingAsync", "O41", WriteCategory.T),
        ("SaveHouseAssetAsync", "O41", WriteCategory.M),
        ("SaveHouseBelongingAsync", "O41", WriteCategory.M),
        ("AddHouseHazardPhotoAsync", "O42", WriteCategory.A),
        ("CloseHouseHazardAsync", "O42", WriteCategory.T),
        ("DeleteHouseHazardAsync", "O42", WriteCategory.P),
        ("DeleteHouseHazardPhotoAsync", "O42", WriteCategory.T),
        ("RaiseHouseHazardAsync", "O42", WriteCategory.A),
        ("ReopenHouseHazardAsync", "O42", WriteCategory.T),
        ("ReviewHouseHazardAsync", "O42", WriteCategory.T),
        ("SaveHouseHazardAsync", "O42", WriteCategory.T),
        ("AddHouseTaskAsync", "O43", WriteCategory.A),
        ("BookHouseTaskAsync", "O43", WriteCategory.T),
        ("CancelHouseTaskAsync", "O43", WriteCategory.T),
        ("CompleteHouseTaskAsync", "O43", WriteCategory.T),
        ("CorrectHouseCompletionAsync", "O43", WriteCategory.T),
        ("DeleteHouseCompletionAsync", "O43", WriteCategory.P),
        ("DeleteHouseTaskAsync", "O43", WriteCategory.P),
        ("ReactivateHouseTaskAsync", "O43", WriteCategory.T),
        ("SaveHouseTaskAsync", "O43", WriteCategory.M),
        ("StartHouseTaskAsync", "O43", WriteCategory.T),
        ("AddHouseInvoiceAsync", "O44", WriteCategory.M),
        ("AddHousePlanDocumentAsync", "O44", WriteCategory.M),
        ("AddHouseTradeAsync", "O44", WriteCategory.M),
        ("AddHouseUtilityAsync", "O44", WriteCategory.M),
        ("DeleteHouseTradeAsync", "O44", WriteCategory.M),
        ("DeleteHouseUtilityAsync", "O44", WriteCategory.M),
        ("RemoveHouseInvoiceAsync", "O44", WriteCategory.M),
        ("RemoveHousePlanDocumentAsync", "O44", WriteCategory.M),
        ("ReviewHousePlanAsync", "O44", WriteCategory.M),
        ("SaveHousePlanAsync", "O44", WriteCategory.M),
        ("SaveHouseTradeAsync", "O44", WriteCategory.M),
        ("SaveHouseUtilityAsync", "O44", WriteCategory.M),
        ("RecordMedicationDoseAsync", "O45", WriteCategory.A),
        ("RecordMedicationSupplyAsync", "O45", WriteCategory.A),
        ("AddPropertyItemAsync", "O46", WriteCategory.M),
        ("AddPropertyNoteAsync", "O46", WriteCategory.A),
        ("AddPropertyOfficeAsync", "O46", WriteCategory.M),
        ("AddPropertyRepairerAsync", "O46", WriteCategory.M),
        ("EditPropertyItemAsync", "O46", WriteCategory.M),
        ("EditPropertyKindAsync", "O46", WriteCategory.M),
        ("IssuePropertyAsync", "O46", WriteCategory.T),
        ("RemovePropertyPlaceAsync", "O46", WriteCategory.M),
        ("ReturnAllPropertyAsync", "O46", WriteCategory.T),
        ("ReturnPropertyAsync", "O46", WriteCategory.T),
        ("SavePropertyTidyAsync", "O46", WriteCategory.M),
        ("SetPropertyOfficeAsync", "O46", WriteCategory.M),
        ("SetPropertyRepairerActiveAsync", "O46", WriteCategory.M),
        ("SetPropertyStatusAsync", "O46", WriteCategory.T),
        ("BookCarAsync", "O47", WriteCategory.T),
        ("BringBackCarAsync", "O47", WriteCategory.T),
        ("CancelCarBookingAsync", "O47", WriteCategory.T),
        ("ChangeCarBookingAsync", "O47", WriteCategory.T),
        ("PickUpCarAsync", "O47", WriteCategory.T),
        ("RecordOdometerAsync", "O47", WriteCategory.A),
        ("RecordVehicleServiceAsync", "O47", WriteCategory.A),
        ("SaveVehicleServiceSettingsAsync", "O47", WriteCategory.T),
        ("ApproveMembershipRequestAsync", "O48", WriteCategory.P),
        ("ArchiveTeamAsync", "O48", WriteCategory.P),
        ("BatchUpdateTeamMembersAsync", "O48", WriteCategory.P),
        ("CreateMembershipRequestAsync", "O48", WriteCategory.P),
        ("CreateTeamAsync", "O48", WriteCategory.P),
        ("DenyMembershipRequestAsync", "O48", WriteCategory.T),
        ("ReassignPrimaryTeamAsync", "O48", WriteCategory.P),
        ("UnarchiveTeamAsync", "O48", WriteCategory.P),
        ("UpdateTeamAsync", "O48", WriteCategory.P),
        ("MoveTeamAsync", "O48", WriteCategory.P),
        ("AcceptLeaveCoverAsync", "O49", WriteCategory.P),
        ("AskForLeaveCoverAsync", "O49", WriteCategory.P),
        ("CreateVisibilityGrantAsync", "O49", WriteCategory.P),
        ("DeclineLeaveCoverAsync", "O49", WriteCategory.T),
        ("DeleteVisibilityGrantAsync", "O49", WriteCategory.T),
        ("EndLeaveCoverAsync", "O49", WriteCategory.T),
        ("UpdateLeaveCoverSettingsAsync", "O49", WriteCategory.P),
        ("CloneRoleAsync", "O50", WriteCategory.P),
        ("CreateRoleAsync", "O50", WriteCategory.P),
        ("DecideAccessRequestAsync", "O50", WriteCategory.P),
        ("DeleteRoleAsync", "O50", WriteCategory.P),
        ("EndAccessRequestAsync", "O50", WriteCategory.T),
        ("KeepPermissionWithAdministratorsAsync", "O50", WriteCategory.P),
        ("MoveHoldersAsync", "O50", WriteCategory.P),
        ("ResetAccessPasswordAsync", "O50", WriteCategory.P),
        ("SendAccessResetCodeAsync", "O50", WriteCategory.P),
        ("SendAccessInvitationAsync", "O50", WriteCategory.P),
        ("CancelAccessInvitationAsync", "O50", WriteCategory.T),
        ("RevokeAccessSessionAsync", "O50", WriteCategory.T),
        ("UpdateAccessLoginAsync", "O50", WriteCategory.P),
        ("UpdateAccessRequestSettingsAsync", "O50", WriteCategory.P),
        ("UpdateNoteTiersAsync", "O50", WriteCategory.P),
        ("UpdatePositionKeySetAsync", "O50", WriteCategory.P),
        ("UpdateRecordAccessAsync", "O50", WriteCategory.P),
        ("UpdateRoleAsync", "O50", WriteCategory.P),
        ("StartImpersonationAsync", "O51", WriteCategory.O),
        ("StartObservingAsync", "O51", WriteCategory.O),
        ("StartRoleImpersonationAsync", "O51", WriteCategory.O),
        ("StopImpersonationAsync", "O51", WriteCategory.O),
        ("StopRoleImpersonationAsync", "O51", WriteCategory.O),
        ("RemoveDashboardDefaultAsync", "O52", WriteCategory.M),
        ("RemoveRateLimitAsync", "O52", WriteCategory.M),
        ("SaveRateLimitAsync", "O52", WriteCategory.M),
        ("SetDashboardDefaultAsync", "O52", WriteCategory.M),
        ("SetPayWeekAsync", "O52", WriteCategory.M),
        ("SetServiceTypeDocumentEndAsync", "O52", WriteCategory.M),
        ("SetServiceTypeCountsOnHoursAsync", "O52", WriteCategory.M),
        ("SetServiceTypeReissueAsync", "O52", WriteCategory.M),
        ("UpdateBandDefaultsAsync", "O52", WriteCategory.M),
        ("UpdateComingUpSettingsAsync", "O52", WriteCategory.M),
        ("UpdatePlanReviewSettingsAsync", "O52", WriteCategory.M),
        ("UpdateRequiredRecordSettingsAsync", "O52", WriteCategory.M),
        ("UpdateServiceTypeAssessmentAsync", "O52", WriteCategory.M),
        ("UpdateStaffReviewSettingsAsync", "O52", WriteCategory.M),
        ("UpdateTenantSettingsAsync", "O52", WriteCategory.M),
        ("AddReferenceValueAsync", "O53", WriteCategory.M),
        ("RenameReferenceValueAsync", "O53", WriteCategory.M),
        ("RestoreReferenceValueAsync", "O53", WriteCategory.M),
        ("RetireReferenceValueAsync", "O53", WriteCategory.M),
        ("SetReferenceSuccessorAsync", "O53", WriteCategory.M),
        ("SetReferenceSettingAsync", "O53", WriteCategory.M),
        ("AddAgreementSectionAsync", "O54", WriteCategory.M),
        ("CreateAgreementClauseAsync", "O54", WriteCategory.M),
        ("CreateAgreementTemplateAsync", "O54", WriteCategory.M),
        ("PublishAgreementTemplateAsync", "O54", WriteCategory.P),
        ("RemoveAgreementSectionAsync", "O54", WriteCategory.M),
        ("ReorderAgreementSectionsAsync", "O54", WriteCategory.M),
        ("SaveAgreementClauseAsync", "O54", WriteCategory.M),
        ("SetAgreementClauseArchivedAsync", "O54", WriteCategory.M),
        ("SetAgreementSectionHeadingAsync", "O54", WriteCategory.M),
        ("SetAgreementTemplateArchivedAsync", "O54", WriteCategory.M),
        ("StartAgreementTemplateDraftAsync", "O54", WriteCategory.M),
        ("SuggestClauseNameAsync", "O54", WriteCategory.O),
        ("SuggestClauseWordingAsync", "O54", WriteCategory.O),
        ("AddTrainingCourseAsync", "O55", WriteCategory.P),
        ("AddTrainingTidyProviderAsync", "O55", WriteCategory.P),
        ("EditTrainingCourseAsync", "O55", WriteCategory.M),
        ("RemoveTrainingCourseAsync", "O55", WriteCategory.P),
        ("SaveTrainingTidyAsync", "O55", WriteCategory.P),
        ("SetToDoListSettingsAsync", "O56", WriteCategory.M),
        ("SetUpNextPinsAsync", "O56", WriteCategory.M),
        ("SetViewReadingAsync", "O56", WriteCategory.M),
        ("SetRosterPicksAsync", "O56", WriteCategory.M),
        ("SetMyDashboardAsync", "O56", WriteCategory.M),
        ("ResetMyDashboardAsync", "O56", WriteCategory.M),
        ("SetMyRailAsync", "O56", WriteCategory.M),
        ("ResetMyRailAsync", "O56", WriteCategory.M),
        ("UpdateUserPreferencesAsync", "O56", WriteCategory.M),
        ("DeleteFeedNotificationAsync", "O57", WriteCategory.A),
        ("MarkAllNotificationsReadAsync", "O57", WriteCategory.A),
        ("MarkNotificationReadAsync", "O57", WriteCategory.A),
        ("MarkRunDoneAsync", "O57", WriteCategory.A),
        ("AddCrashPersonNoteAsync", "O58", WriteCategory.A),
        ("MarkCrashReportReviewedAsync", "O58", WriteCategory.T),
        ("MarkPlatformCrashReportReviewedAsync", "O58", WriteCategory.T),
        ("MarkStallReviewedAsync", "O58", WriteCategory.T),
        ("ReportSuppressedCountAsync", "O58", WriteCategory.A),
        ("ReviewFaultIssueAsync", "O58", WriteCategory.T),
        ("ReviewAllFaultsAsync", "O58", WriteCategory.T),
        ("DeleteReviewedFaultsAsync", "O58", WriteCategory.T),
        ("SetFaultIssueFixAsync", "O58", WriteCategory.T),
        ("SendConnectionsAsync", "O58", WriteCategory.A),
        ("SendEditorTrailsAsync", "O58", WriteCategory.A),
        ("SendFeedbackOpensAsync", "O58", WriteCategory.A),
        ("SendScreenLagsAsync", "O58", WriteCategory.A),
        ("SendScreenLoadsAsync", "O58", WriteCategory.A),
        ("SendSittingHealthAsync", "O58", WriteCategory.A),
        ("SendUiSignalsAsync", "O58", WriteCategory.A),
        ("SubmitCrashReportAsync", "O58", WriteCategory.A),
        ("TrackNavigationAsync", "O58", WriteCategory.A),
        ("ChangePasswordAsync", "O59", WriteCategory.O),
        ("FinishPasswordResetAsync", "O59", WriteCategory.O),
        ("StartPasswordResetAsync", "O59", WriteCategory.O),
        ("CheckSetUpCodeAsync", "O59", WriteCategory.O),
        ("CheckSetUpNameAsync", "O59", WriteCategory.O),
        ("SendSetUpEmailCodeAsync", "O59", WriteCategory.O),
        ("CheckSetUpEmailCodeAsync", "O59", WriteCategory.O),
        ("FinishSetUpAsync", "O59", WriteCategory.O),
        ("CheckWritingAsync", "O59", WriteCategory.O),
        ("LoginAsync", "O59", WriteCategory.O),
        ("SelectTenantAsync", "O59", WriteCategory.O),
        ("OpenDemoAsync", "O59", WriteCategory.O),
    ];

    /// <summary>
    /// No write family at present.
    /// </summary>
    private static readonly string[] UnmappedList =
    [
        // --- workforce: Outlook, leave and availability asks ---
        "LinkOutlookCalendarAsync", "SaveOutlookCalendarChoicesAsync", "UnlinkOutlookCalendarAsync",
        "MatchOutlookCalendarAsync", "MakePlannedFromOutlookAsync", "SaveOutlookCalendarSettingsAsync",
        "AnswerMyTimesRequestAsync", "CloseTimesRequestAsync", "SendTimesRequestsAsync",
        "SetStaffLunchAsync", "SetTravelGapReasonAsync", "MarkWhatsNewSeenAsync", "AddGovContractDocumentAsync",
        "AddHouseDamageDocumentAsync", "AddHouseFireLogAsync", "AddHouseLayoutAsync", "AddRateVersionAsync",
        "CreateFundingCostingAsync", "UpdateFundingCostingAsync", "DeleteFundingCostingAsync",
        "CopyCostingToPlannedPurchasesAsync",
        "AddHouseToSiteAsync", "CreateHouseSiteAsync", "RemoveHouseFromSiteAsync", "SaveHouseSiteAsync",
        "BringHouseTeamUpToDateAsync", "SetHouseTeamAsync", "SetOwnStaffAsync", "SetSiteStaffingAsync",
        "AddSiteNoteAsync", "SaveSiteNoteAsync", "DeleteSiteNoteAsync",
        "AcknowledgeEntryBriefingItemAsync",
        "StartInductionAsync", "ChangeInductionPersonAsync", "StopInductionAsync",
        "SetLeaveReportAsync", "PutInLeaveFormFromAdvanceAsync", "AskLeaveAdvanceAsync", "AddLeaveByHandAsync",
        "RemoveLeaveByHandAsync", "AskLeaveEndEarlyAsync", "DecideLeaveEndEarlyAsync",
        "WithdrawLeaveEndEarlyAsync", "RestoreShippedFormAsync", "DeleteFormTypeAsync",
        "AddAppointmentTypeAsync", "AddAppointmentTypeTagAsync", "UpdateAppointmentTypeTagAsync",
        "AdjustLeaveBalanceAsync", "ApplyLeaveRecalculatedAsync", "DecidePayrollHolidaysAsync",
        "AddMissingHolidaysAsync", "AddOwnHolidayAsync", "EditOwnHolidayAsync",
        "RemoveOwnHolidayAsync", "AddSupervisionNoteAsync", "AddClientConsentAsync", "UpdateClientConsentAsync",
        "WithdrawClientConsentAsync", "AddNotToBeSentAsync", "EndNotToBeSentAsync",
        "AddTaxiAccountAsync", "AddTaxiBookingAsync", "AddTaxiCompanyAsync", "AddVisitNoteAsync",
        "AnswerFeedbackAsync", "AnswerOpenShiftOfferAsync", "AnswerSupervisionActionAsync",
        "AnswerSurveyAsync", "ApplyFunderFileAsync", "ApproveSuggestedAsync", "ApproveSupervisionJournalAsync",
        "ApproveVisitAsync", "ArchiveTaxiAccountAsync", "ArchiveTaxiCompanyAsync",
        "AskAvailabilityAsync", "AskForOpenShiftAsync", "AssignAllUsersToDefaultTeamAsync", "AssignPoolCarAsync",
        "BookAppointmentAsync", "BookHouseDamageAsync", "BookPlaceFromAddressAsync", "CancelBankFileAsync",
        "CancelMyPhoneSetupCodeAsync", "CancelPhoneSetupCodeAsync", "CancelTaxiBookingAsync",
        "ChangeCommsGroupAsync", "ChangeGovContractRateAsync", "ClearCommsUndeliverableAsync",
        "ChangeOfflineSwitchAsync", "ApproveOfflineDeviceAsync", "WithdrawOfflineDeviceAsync",
        "SuspendOfflineDeviceAsync", "BarOfflineDeviceAsync", "RestoreOfflineDeviceAsync",
        "WithdrawMyOfflineDeviceAsync", "ReportMyOfflineDeviceLostAsync",
        "SaveOfflineRegisterSettingsAsync",
        "ChangePhonePinAsync", "ArmPhoneOfflineAsync", "RegisterPhoneBiometricAsync",
        "RemovePhoneBiometricAsync", "SignInWithPhoneBiometricAsync",
        "ChangeVisitBehindFenceAsync", "ChangeVisitWorkerAsync", "StaffCannotComeAsync",
        "ChangeVisitPlaceAsync", "PreviewOffSickAsync", "RecordOffSickAsync", "RemoveOffSickAsync",
        "CheckExtendShiftAsync", "ExtendShiftAsync", "SayShiftNotGoneAheadAsync", "CorrectShiftTimesAsync",
        "SavePlannedAsync", "RemovePlannedAsync", "DropPlannedNameAsync", "RecordPlannedAsync",
        "ShareRosterAsync", "UnshareRosterAsync",
        "CheckAppointmentBookingAsync", "CheckClientAwayAsync", "CheckDayBlockAsync", "CheckWeeklyBlockAsync",
        "ClaimSupervisionAsync", "ClearApprovedPaymentAsync", "ClearFormLineAsync", "ClearFeedbackAsync",
        "ClearSeatAsync", "ClearVisitOutcomeAsync", "CloseSurveyAsync", "ConfirmGovMinutesAsync",
        "ConvertHoldsAsync", "CopyAgreementTemplateAsync", "CreateCommsGroupAsync",
        "CreateDisabilityAsync", "CreateDistrictAsync", "CreateFunderAsync", "CreateGlobalMeetingPlaceAsync",
        "CreateNASCAsync", "CreatePayrollCodeAsync", "CreateRegionAsync", "CreateServiceTypeAsync",
        "CreateTestNotificationAsync", "CreateVisitGroupAsync",
        "DeactivateUserAsync", "DecideVisitKmAsync", "DeclineAvailabilityAskAsync", "DeleteCommsGroupAsync",
        "DeleteDisabilityAsync", "DeleteDistrictAsync", "DeleteFunderAsync", "DeleteHouseDamageAsync",
        "DeleteHouseFireLogAsync", "DeleteNASCAsync", "DeleteNotificationAsync", "DeletePayrollCodeAsync",
        "DeletePendingAsync", "DeleteRegionAsync", "DeleteServiceTypeAsync", "DeleteSupervisionNoteAsync",
        "DeleteTeamAsync", "DiscardAgreementTemplateDraftAsync", "DismissPlanAlertAsync", "DraftPlanRoutinesAsync",
        "EditJournalAsync", "EditSupervisionJournalAsync", "EnrolPhoneAsync", "EnrolPhoneWithPassAsync",
        "FinishSupervisionAsync", "FollowUpUrgentAsync",
        "CreatePlanRoutineAsync", "UpdatePlanRoutineAsync", "DeletePlanRoutineAsync",
        "SaveFeedbackAsync", "ForgetPhonePushTokenAsync",
        "GetCommsOutlookTestAsync", "GiveSeatAsync", "SuggestHolidayRosterAsync", "AcceptHolidayRosterAsync",
        "SetMustCoverAsync", "SetHolidayDecisionAsync",
        "WorkShiftDuringLeaveAsync", "ImportFeedbackAnswersAsync", "KeepEarlierDecisionAsync",
        "KeepGoingSupervisionAsync", "LeaveVisitGroupAsync", "LogExportAsync", "LogoutAsync", "StartOneClientAsync",
        "OneClientFromShiftAsync", "StopOneClientAsync",
        "MakeBankLinkKeysAsync", "MakeMyPhoneSetupCodeAsync",
        "MakePhoneSetupCodeAsync", "MarkAllNotificationsAsReadAsync", "MarkMyFeedbackReportSeenAsync",
        "MarkMyFeedbackSeenAsync", "MarkNotificationAsReadAsync",
        "MoveClaimAsync", "OfferSeatAsync", "PayrollApproveAsync", "RemindApprovalsAsync", "UpdateApprovalsDueAsync",
        "PlaceServiceLineHoldAsync", "PreviewFunderFileAsync", "PreviewVisitOutcomeAsync", "GetVisitActsManyAsync",
        "GetCaseloadFeedPageAsync", "ReactivateUserAsync",
        "RecordAttendanceAsync", "RecordAttendanceEntryAsync", "RecordSeatInterestAsync",
        "ReinvoiceRunAsync", "ReissueAndMoveAsync", "RemindSurveyAsync", "RemoveAccessPhoneAsync",
        "SetAccessPhoneWorkPhoneAsync", "RemoveBlockAsync", "RemoveCommsLetterAsync",
        "GetPasskeySetUpOptionsAsync", "GetPasskeySignInOptionsAsync", "RemovePasskeyAsync", "SetUpPasskeyAsync",
        "SignInWithPasskeyAsync",
        "RemoveComputerSignInAsync", "RemoveHouseLayoutAsync", "RemovePoolCarAsync", "RemoveThisPhoneAsync",
        "RemoveVisitAsync", "RenewComputerSignInAsync", "ReopenVisitAsync", "RepairHouseDamageAsync",
        "ReplaceHomeMeetingPlaceAsync", "ReportHouseDamageAsync", "ReportInstallAsync", "RestoreTaxiCompanyAsync",
        "RestoreVisitAsync", "ResubmitJournalAsync", "ResumeServiceLineAsync", "ReturnSupervisionJournalAsync",
        "ReverseAdjustmentAsync",
        "SaveClientAwayAsync", "SaveDayBlockAsync", "SaveFunderRegionAsync", "SaveGovContractAsync",
        "SaveHouseDamageAsync", "SaveHouseFireLogAsync", "SavePhoneSetupSettingsAsync", "SavePlaceFundingAsync",
        "SaveWeeklyBlockAsync", "SaySupervisionHappenedAsync",
        "SelectTenantOnPhoneAsync", "SwitchTenantOnPhoneAsync",
        "SendFeedbackAsync", "UploadFeedbackScreenAsync", "AddToMyFeedbackAsync", "ChangeMyFeedbackAsync",
        "SendMyFeedbackAgainAsync", "WithdrawMyFeedbackAsync",
        "AskHelpAsync", "RateHelpAnswerAsync", "SendJsonAsync", "SendMyPhoneSetupCodeAsync",
        "SendPendingNowAsync", "SendPhoneSetupCodeAsync", "SendSurveyAsync", "SetAgreementSectionPrintAsync",
        "SetAgreementSectionPrintsOnAsync", "SetAgreementTemplateDetailsAsync",
        "SetGovUpdateDateAsync", "SetInvoiceLineAmountAsync", "SetInvoiceLineDatesAsync",
        "SetInvoiceLineRouteAsync", "SetPaymentArrangementDefaultPurposeAsync", "SetPhonePushTokenAsync", "SaveWebPushAsync", "CheckWebPushAsync", "ForgetWebPushAsync",
        "SetSeatPriorityAsync", "SetServiceTypeHazardAsync", "SetSupervisionFocusAsync", "SetSupervisionHowAsync",
        "SetSupervisionLeadAsync", "SetSupervisionPrefsAsync", "SetUpComputerSignInAsync", "SetVisitOutcomeAsync",
        "SetVisitPlaceAtAsync", "SignInOnComputerAsync", "SignInWithPhonePinAsync", "StartPayQueryAsync",
        "StartSupervisionAsync", "StartVisitExpenseAsync", "StopBlockSeriesAsync", "StopObservingAsync",
        "SurveyNotNowAsync", "TakePhoneSetupCodeAsync", "TakePhonePreparationAsync",
        "GetPhonePreparationStatusAsync", "SendPhoneActivationKeyAsync", "ActivatePreparedPhoneAsync",
        "PreparePhoneAsync", "CancelPhonePreparationAsync",
        "SaveNewStaffSettingsAsync", "MakeTestPersonAsync", "StartTestPersonAgainAsync",
        "SaveMailSettingsAsync", "SaveSystemTeamMembersAsync", "CarryOverOldPhoneAsync", "TapSupervisionAsync",
        "TerminateUserAsync", "TickPlanStepAsync", "TidyCommsGroupAsync", "UndoRunDoneAsync", "UndoVisitApprovalAsync",
        "UngroupVisitsAsync", "UpdateAlertSwitchesAsync",
        "UpdateAppointmentTypeAsync", "UpdateApprovalTiersAsync", "UpdateAttendanceSettingsAsync",
        "UpdateContractorContactAsync", "UpdateContractorIdentityAsync",
        "UpdateDisabilityAsync", "UpdateDistrictAsync", "UpdateFunderAsync", "UpdateNASCAsync", "UpdatePayrollCodeAsync",
        "UpdatePlanAlertSettingsAsync", "UpdatePositionBundlesAsync", "UpdatePositionReachAsync", "UpdatePositionAdministersAsync",
        "SetPersonAdministratorAsync", "SaveWhoSeesWhatAsync",
        "UpdateRegionAsync", "UpdateRolePermissionsAsync", "UpdateServiceTypeAsync", "UpdateSupervisionNoteAsync",
        "UpdateSupervisionSettingsAsync", "UpdateTaxiAccountAsync", "UpdateTaxiBookingAsync", "UpdateTaxiCompanyAsync",
        "UpdateCancellationSettingsAsync", "UpdateClaimSettingsAsync", "UpdateTravelSettingsAsync",
        "UpdateLeaveSettingsAsync", "UpdateVisitGroupAsync",
        "WithdrawAvailabilityAskAsync", "WithdrawOpenShiftAskAsync", "WithdrawRateVersionAsync", "WithdrawSeatOfferAsync",
        "CheckOwnShiftAsync", "SaveOwnShiftAsync", "CancelOwnShiftAsync", "ShareOwnRosterAsync", "UnshareOwnRosterAsync",
        "SendOwnInvoiceAsync", "ApproveOwnInvoiceAsync", "ReturnOwnInvoiceAsync", "MakeClientMainLoginAsync",
        "SwitchClientMainLoginAsync",
        "ShareClientLoginAsync", "NewClientLoginPasswordAsync", "EndClientLoginAsync", "InviteClientLoginAgainAsync",
        "AddClientFamilyLoginAsync", "AddClientContractorLoginAsync", "SetClientLoginTicksAsync",
        "ApprovePharmacyRequestAsync", "DeclinePharmacyRequestAsync", "SetPharmacyPersonActiveAsync",
        "CreatePharmacyAsync", "UpdatePharmacyAsync", "AssignPharmacyClientAsync", "EndPharmacyClientAsync",
        "SwitchPharmacyLoginOnAsync", "SwitchPharmacyLoginOffAsync", "NewPharmacyLoginPasswordAsync",
        "SubmitPharmacyAccountRequestAsync", "ResendPharmacyRequestCodeAsync", "VerifyPharmacyRequestAsync",
        "SignInPharmacyPersonAsync", "ConfirmPharmacyPersonAsync",
        "AskPharmacyPasswordResetAsync", "ConfirmPharmacyPasswordResetAsync", "EndPharmacySittingAsync",
        "AddPharmacyMedicineAsync", "AddPharmacyPrescriptionAsync", "ReviewPharmacyMedicineAsync",
        "EditPharmacyMedicineAsync", "CheckPharmacyPrescriptionAsync", "EditPharmacyPrescriptionAsync",
        "EndPharmacyPrescriptionAsync",
        "SwitchAgencyLoginOnAsync", "SwitchAgencyLoginOffAsync", "NewAgencyLoginPasswordAsync",
        "SetAgencyLoginSitesAsync", "SayWhoIsSigningInAsync", "ChooseAgencySiteAsync", "EndAgencySittingAsync",
        "FinishOffboardingAsync", "TickOffboardingAsync", "UpdateOffboardingSettingsAsync",
        // --- mail and letters (own module, not in the write catalogue) ---
        "GetMailListAsync", "MarkMailOpenedAsync", "StartMailThreadAsync", "SaveMailOwnGroupAsync",
        "RemoveMailOwnGroupAsync", "ReplyToMailAsync", "SendMailNowAsync", "TakeMailBackAsync", "StopMailAskAsync",
        "AddMailPeopleAsync", "PutMailAwayAsync", "BringMailBackAsync", "LeaveMailThreadAsync", "WriteToMailSendAsync",
        "PutMailSendAwayAsync", "BringMailSendBackAsync", "MarkMailSendReadAsync", "StopMailSendAsksAsync",
        "ReadMailLinksAsync", "AssistMailAsync", "AttachMailFileAsync", "RemoveMailFileAsync",
        // --- the header screen switch (navigation, no data) ---
        "SwitchOrganisationModuleAsync",
    ];

    /// <summary>
    /// Every family, in descriptor order.
    /// </summary>
    public static IReadOnlyList<WriteFamily> Families => FamilyList;
    /// <summary>
    /// The order of this array is the order that Families returns, and it runs P01 to P59 and then
    /// O01 to O59. Ids must be unique, because ById is built from this array and a repeated id
    /// throws during type initialization. A family does not need a member in MappedList: P03, P37
    /// and O02 have none, but Families still lists them and Family still finds them. Only P22 and
    /// P59 pass a fourth constructor argument. All the other descriptors use the three-argument
    /// form.
    /// </summary>
    private static readonly WriteFamily[] FamilyList =
    [
        // People and their records.
        new("P01", "Add person", WriteCategory.P),

        new("P02", "Profile fields", WriteCategory.M),

        new("P03", "HR fields", WriteCategory.M),

        new("P04", "Phones and emails", WriteCategory.M),

        new("P05", "Languages and ethnicities", WriteCategory.M),

        new("P06", "Health cards", WriteCategory.M),

        new("P07", "Bank, IRD, tax code, KiwiSaver", WriteCategory.P),

        new("P08", "Licensing and compliance", WriteCategory.M),

        new("P09", "Photo", WriteCategory.M),

        new("P10", "Position change", WriteCategory.P),

        new("P11", "Team membership from a profile", WriteCategory.P),

        new("P12", "Alerts", WriteCategory.M),

        new("P13", "Contact add and edit", WriteCategory.M),

        new("P14", "Contact removal", WriteCategory.P),

        new("P15", "Meeting-place edit", WriteCategory.M),

        new("P16", "Meeting-place add, remove, replace home", WriteCategory.T),

        new("P17", "Access codes", WriteCategory.P),

        new("P18", "Record-access requests and reasons", WriteCategory.O),

        new("P19", "Termination request and confirm", WriteCategory.T),

        new("P20", "Termination cancel and rehire", WriteCategory.P),

        new("P21", "Client exit service", WriteCategory.T),

        new("P22", "Person note add", WriteCategory.A, "notes"),

        new("P23", "Person note edit", WriteCategory.M),

        new("P24", "Person note delete", WriteCategory.P),

        new("P25", "Journal decisions", WriteCategory.T),

        new("P26", "Pins", WriteCategory.A),

        new("P27", "Reminders", WriteCategory.A),

        new("P28", "Assessment start", WriteCategory.T),

        new("P29", "Assessment save", WriteCategory.M),

        new("P30", "Assessment workflow", WriteCategory.T),

        new("P31", "Assessment discard", WriteCategory.P),

        new("P32", "Assessment lock", WriteCategory.O),

        new("P33", "Plan assists by Claude", WriteCategory.O),

        new("P34", "Service line add", WriteCategory.T),

        new("P35", "Service line edit", WriteCategory.M),

        new("P36", "Service line delete", WriteCategory.P),

        new("P37", "Exit raise", WriteCategory.T),

        new("P38", "Exit decisions", WriteCategory.T),

        new("P39", "Service authorisations", WriteCategory.P),

        new("P40", "Overlap resolve", WriteCategory.P),

        new("P41", "Rates and admin percentages", WriteCategory.P),

        new("P42", "Planned purchases and services purchased", WriteCategory.P),

        new("P43", "Claim entry", WriteCategory.P),

        new("P44", "Claim edit", WriteCategory.T),

        new("P45", "Claim delete and credit", WriteCategory.P),

        new("P46", "Claim read-report answers", WriteCategory.A),

        new("P47", "Deposits and refunds", WriteCategory.P),

        new("P48", "Payee arrangements", WriteCategory.P),

        new("P49", "Documents", WriteCategory.A),

        new("P50", "Agreement generate", WriteCategory.P),

        new("P51", "Agreement publish", WriteCategory.T),

        new("P52", "Agreement legal acts", WriteCategory.P),

        new("P53", "NASC submission", WriteCategory.P),

        new("P54", "Hazard assessment", WriteCategory.T),

        new("P55", "Profile medication checks", WriteCategory.A),

        new("P56", "Staff review moves", WriteCategory.T),

        new("P57", "Staff review signing", WriteCategory.P),

        new("P58", "Training records", WriteCategory.A),

        new("P59", "Journal entry add", WriteCategory.A, "journals"),

        // The office pages: claims, invoicing, payroll and the finance tools.
        new("O01", "Payments queue confirm", WriteCategory.T),

        new("O02", "Take back", WriteCategory.T),

        new("O03", "Hold", WriteCategory.T),

        new("O04", "Release and correct", WriteCategory.T),

        new("O05", "Deny", WriteCategory.P),

        new("O06", "Funding review", WriteCategory.T),

        new("O07", "Pay in advance, adjustments, review rules", WriteCategory.P),

        new("O08", "Direct credit records", WriteCategory.P),

        new("O09", "Bank file", WriteCategory.O),

        new("O10", "Payee review and finance decision", WriteCategory.T),

        new("O11", "Payee and provider corrections", WriteCategory.P),

        new("O12", "Claim read reports (platform)", WriteCategory.M),

        new("O13", "Generation commit", WriteCategory.P),

        new("O14", "Invoice runs", WriteCategory.P),

        new("O15", "Invoice lines", WriteCategory.T),

        new("O16", "Pay run", WriteCategory.P),

        new("O17", "New staff", WriteCategory.P),

        // Mail and letters.
        new("O18", "Sends, tests, stop, Outlook reports", WriteCategory.P),

        new("O19", "Letters, letterhead, signature", WriteCategory.M),

        new("O20", "Broadcasts", WriteCategory.P),

        new("O21", "Opt-outs", WriteCategory.A),

        new("O22", "Sender and domain setup", WriteCategory.P),

        new("O23", "Invitations and complaint forms", WriteCategory.P),

        new("O24", "Template approval and sending switch", WriteCategory.P),

        // Forms.
        new("O25", "Form start and documents", WriteCategory.A),

        new("O26", "Form answers and drafts", WriteCategory.M),

        new("O27", "Form submit", WriteCategory.P),

        new("O28", "Form moves", WriteCategory.T),

        new("O29", "Form discard", WriteCategory.P),

        new("O30", "Form types and publish", WriteCategory.P),

        // Governance: board papers, policies and documents.
        new("O31", "Board meetings", WriteCategory.P),

        new("O32", "Resolutions", WriteCategory.P),

        new("O33", "Governance registers", WriteCategory.M),

        new("O34", "Governance plans and actions", WriteCategory.M),

        // Houses and residents, with the property and cars that go with the house.
        new("O35", "House notes and acknowledgements", WriteCategory.A),

        new("O36", "House fund", WriteCategory.A),

        new("O37", "Rooms", WriteCategory.T),

        new("O38", "Residents, stays, absences", WriteCategory.T),

        new("O39", "House lifecycle, details, staff, briefing settings", WriteCategory.M),

        new("O40", "House codes", WriteCategory.P),

        new("O41", "House assets and belongings", WriteCategory.M),

        new("O42", "House hazards", WriteCategory.T),

        new("O43", "House tasks", WriteCategory.T),

        new("O44", "Trades, utilities, invoices, plans", WriteCategory.M),

        new("O45", "Medication doses and supplies", WriteCategory.A),

        new("O46", "Property items, custody, offices, repairers", WriteCategory.T),

        new("O47", "Cars", WriteCategory.T),

        // Teams and access.
        new("O48", "Teams and membership", WriteCategory.P),

        new("O49", "Covers and visibility grants", WriteCategory.P),

        new("O50", "Positions, grids, access management", WriteCategory.P),

        new("O51", "View-as", WriteCategory.O),

        // Setup and lookups.
        new("O52", "Organisation settings", WriteCategory.M),

        new("O53", "Reference lists", WriteCategory.M),

        new("O54", "Agreement templates and clauses", WriteCategory.M),

        new("O55", "Training catalogue", WriteCategory.P),

        // Personal settings and notifications.
        new("O56", "Personal settings", WriteCategory.M),

        new("O57", "Notifications and Up next", WriteCategory.A),

        // The shell's own housekeeping.
        new("O58", "Shell telemetry and fault reviews", WriteCategory.A),

        // Sign-in, password, setup.
        new("O59", "Sign-in, passwords, Claude checks", WriteCategory.O),
    ];

    /// <summary>
    /// This must stay below FamilyList and above ByMember, because static field initializers run in
    /// textual order. If it were moved below ByMember, it would still be null when ByMember's
    /// Select reads it, and the type would fail to initialize. The ordinal comparer makes the
    /// lookup case-sensitive, so Family("p01") returns null while Family("P01") returns the Add
    /// person descriptor. ByMember takes each mapped entry's family object from here, so every
    /// entry in one family shares the same WriteFamily instance.
    /// </summary>
    private static readonly FrozenDictionary<string, WriteFamily> ById =
        FamilyList.ToFrozenDictionary(family => family.Id, StringComparer.Ordinal);

    /// <summary>
    /// Every calling member, mapped to its family or marked unmapped.
    /// </summary>
    private static readonly FrozenDictionary<string, WriteFamilyEntry> ByMember =
        MappedList.Select(entry => new WriteFamilyEntry(entry.Member, ById[entry.Family], entry.Category))
            .Concat(UnmappedList.Select(member => new WriteFamilyEntry(member, null, WriteCategory.Unmapped)))
            .ToFrozenDictionary(entry => entry.Member, StringComparer.Ordinal);

    /// <summary>
    /// One family, by id, or <c>null</c>.
    /// </summary>
    public static WriteFamily? Family(string id) => ById.GetValueOrDefault(id);

    /// <summary>
    /// Whether the member is in the map.
    /// </summary>
    public static bool Knows(string member) => ByMember.ContainsKey(member);

    /// <summary>
    /// Always returns an entry and never null, so callers can read the family and category without
    /// checking for a missing key. For an unknown name it returns an unmapped entry. For a name in
    /// UnmappedList it returns the stored entry, which has the same shape: a null family and the
    /// Unmapped category. Because the two cases look alike, Knows is the way to tell a listed
    /// member from an unknown one.
    /// </summary>
    public static WriteFamilyEntry For(string member)
    {
        // A null name is rejected here with an ArgumentNullException for member, so it fails
        // before it reaches the dictionary lookup. Knows and Family have no such guard.
        ArgumentNullException.ThrowIfNull(member);
        // There are three outcomes. For example, "UpdateUserAsync" returns the stored entry with
        // family P02 and category M. "LogoutAsync" returns its stored unmapped entry.
        // "NoSuchAsync" is in neither list, so a new unmapped entry is built on each call, and
        // Knows("NoSuchAsync") returns false. Built entries are never added to ByMember, so
        // Entries lists only the members in the two tables.
        return ByMember.TryGetValue(member, out var entry)
            ? entry
            : new WriteFamilyEntry(member, null, WriteCategory.Unmapped);
    }

    /// <summary>
    /// Every member in the map, mapped or unmapped.
    /// </summary>
    public static IReadOnlyCollection<WriteFamilyEntry> Entries => ByMember.Values;

}
