using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Think-Funding ledger's one audited write surface — the four permitted paths into
/// ContractorAdjustmentLog / ContractorClaimMovement. Each validates, writes inside its own transaction (no
/// outer <c>BeginTransactionAsync</c> frame), and projects one AuditLog row via
/// <see cref="IFundingAuditWriter"/> (the log stays empty in the application-only root). The
/// money-discussion-gate is owned lane-wide rather than re-stated on each method, the
/// same archive-date read this answers.
/// </summary>
public interface IFundingLedgerService
{
    /// <summary>
    /// Every ledger movement a service document took part in — adjustments against its
    /// allocation, claims resolved against it — oldest first, each one named beside the change it made.
    /// </summary>
    Task<List<FundingMovementDto>> GetMovementsForDocumentAsync(int serviceDocumentId);

    /// <summary>
    /// The funded authorisations a name or a document number finds, for the adjustment, move and correction forms
    /// — the head of the one authorisation index the register also reads. Capped, because a
    /// search box is for narrowing to one.
    /// </summary>
    Task<FundedAuthorisationSearchDto> SearchFundedAuthorisationsAsync(string? query, int take = 8);

    /// <summary>
    /// What one funded authorisation is worth — Total Allocation less the unsettled claims against it — with every
    /// adjustment and every claim move that has ever touched it, for the form's own live arithmetic
    /// and the record's history. Null where no allocation is carrying it, which is what "not
    /// funded" means here.
    /// </summary>
    Task<FundedAuthorisationDto?> GetFundedAuthorisationAsync(int serviceDocumentId);

    /// <summary>
    /// The first permitted path — one audited balance adjustment. Runs every invariant at submit (re-read inside
    /// the write path) before it touches the row.
    /// </summary>
    /// <exception cref="InvalidOperationException">An adjustment already holding this idempotency key exists (the replayed decisions make retry-safe at the client).</exception>
    Task<(string AdjustmentId, string ReferenceNumber)> CreateAdjustmentAsync(CreateAdjustmentRequest request, int actingUserId);

    /// <summary>
    /// The second permitted path — one audited claim move, held as a <c>ContractorClaimMovement</c> pair so the claim's
    /// live amount always reads from this one truth. Returns whether the acting contractor may write off the
    /// shortfall this press produces.
    /// </summary>
    Task<(bool MayWriteOff, string Message)> MoveClaimAsync(int claimId, MoveClaimRequest request, int actingUserId);

    /// <summary>
    /// The third permitted path — reverses one committed adjustment under the honest statement it requires. Refuses on
    /// a closed month and on an unspent holder (most recent first).
    /// </summary>
    Task<(string ReversalAdjustmentId, string Message)> ReverseAdjustmentAsync(int adjustmentId, string reason, bool mayWriteOff, int actingUserId);

    /// <summary>
    /// The fourth permitted path — one site receipt. Not duplicate-guarded. A group charge occurs on the receipt
    /// and the hours-cap resolution runs in the same transaction. Names the funds every person on a
    /// shared-dispatch row's own lines reach for — never a "batch".
    /// </summary>
    Task<(string ReceiptId, string FundsReachedForPeople)> CreateReceiptAsync(CreateReceiptRequest request, int actingUserId);

    /// <summary>
    /// The account behind one client — Child ConstantModule Public_PERSON_CON(pscC,pscN,pscG,pscA).DepositWithdrawalExit. Null where no account has
    /// ever been opened, which the caller reads as "not held" — that reading is safe only because
    /// the money-discussion-gate refuses the whole screen first.
    /// </summary>
    Task<ClientDepositDto?> GetDepositAsync(int clientId);

    /// <summary>
    /// Records funds going into the account against one client — Child ConstantModule Public_PERSON_CON(pscC,pscN,pscG,pscA).DepositWithdrawalExit, its submit
    /// path (c9004.aspx.cs:704-770). "A deposit decrements funds already owed — it can never create a new row, so
    /// there is no create_if_missing and no cap".
    /// </summary>
    /// <exception cref="InvalidOperationException">An adjustment already holding this idempotency key exists, or no account has ever been opened against this client (the replayed decisions make retry-safe at the client).</exception>
    Task<(bool RowWillBeFilled, string Message)> RecordDepositAsync(int clientId, RecordDepositRequest request, int actingUserId);

    /// <summary>
    /// Refunds fees already taken out of the account against one client — Child ConstantModule
    /// Public_PERSON_CON(pscC,pscN,pscG,pscA), c9004.aspx.cs:668-691, the submit leg.
    /// </summary>
    /// <exception cref="InvalidOperationException">An adjustment already holding this idempotency key exists, or no account has ever been opened against this client (the replayed decisions make retry-safe at the client).</exception>
    Task<(bool RestoresTheRow, string Message)> RefundDepositAsync(int clientId, RefundDepositRequest request, int actingUserId);

    /// <summary>
    /// What one exit document decides about the deposit against one client — Child ConstantModule Public_PERSON_CON(pscC,pscN,pscG,pscA).DepositWithdrawalExit at the
    /// end of life, its decision leg (c9004.aspx.cs:1005-1128). Written once, on that one document, filed in Project
    /// 6's Case Audit: no row elsewhere, no federal report, no balance change. Two kinds, a closed set — Applied
    /// consumes the account, ReturnedToPerson pays what is still held back.
    /// </summary>
    Task<(bool DecisionRecorded, string Message)> RecordExitDecisionAsync(int clientId, RecordDepositExitDecisionRequest request, int actingUserId);

    /// <summary>
    /// What an exit document would leave outstanding against the deposit — the model names for the three-way
    /// choice's completeness rule. <paramref name="exitDocumentId"/>, where held, names the exit an
    /// edit is changing, so its own recorded decision's effect on the same account is discounted.
    /// </summary>
    Task<decimal> UndecidedUnspentDepositAsync(int clientId, int? exitDocumentId = null);
}
