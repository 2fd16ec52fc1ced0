namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// Bucket key for the SIL overlap-prevention sweep — appointments only collide when
/// they sit on the same service line, authorisation, and date window for the same
/// client. Distinct from AISLA's <c>OverlapKey</c> (which includes
/// <c>ProgramRateStructureId</c> because AISLA spans multiple program types under
/// one contract) — SIL is single-program-per-contract-effect, so the extra dimension
/// would just over-fragment the buckets the sweep walks.
/// </summary>
public sealed record SilOverlapKey(
    int  ClientId,
    int  ServiceLineId,
    int  ServiceDocumentId,
    int? ContractId,
    DateTime Start,
    DateTime End);

/// <summary>
/// Slice of a Move Service's CC panel the SIL detector reads. Narrower than the
/// feature-owned <c>MoveServicePanel</c> because the detector only needs identity,
/// segment kind, and overall window — the per-extension date slices stay out of
/// Core's coupling envelope.
/// </summary>
public sealed record SilMoveService(
    int      ServiceLineId,
    bool     IsSil,
    DateTime Start,
    DateTime End);

/// <summary>
/// Billing-bank bucket key — covers the four dimensions SIL uses to isolate a
/// client/service-line/authorisation slice. Last-service-date is the per-bucket
/// high-water-mark for billed lines (sorted ascending, the last element is the
/// most recent commenced shift). Distinct from AISLA's <c>BankKey</c> which
/// adds <c>ProgramRateStructureId</c> for the same multi-program-per-contract
/// reason as the SIL overlap key.
/// </summary>
public sealed record SilBankKey(
    int  ClientId,
    int  ServiceLineId,
    int  ServiceDocumentId,
    int? ContractId);

/// <summary>
/// Most-recently-progressed billing_line row per
/// (<c>SA_Service_ID</c>, <c>Contract_ID</c>) pair for SIL — surfaced to the bank so
/// <c>ClassifyDay</c> can decide whether a worked shift is a legacy progression
/// (<c>LastDate &gt;= windowStart</c>) or a fresh worked shift
/// (<c>LastDate &lt; windowStart</c>). Wraps the per-row data the loader grouped
/// during the same query so the consumer applies the per-invoice <c>windowStart</c>
/// at classification rather than baking it into the loader.
/// </summary>
public sealed record SilPastLine(
    int        SaId,
    int?       ContractId,
    DateTime   Start,
    DateTime   End,
    double     Rate,
    string     Number);
