using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Profile;

/// <summary>
/// Composes one list of every movement against a client's funding cap:
/// service claim lines, each paired with the IRD line that carried it, and
/// the recorded funding movements, walked against the support left.
/// </summary>
public static partial class ClientFundingLedger
{
    /// <summary>The status shown for a projected week.</summary>
    public const string NotClaimedYet = "Not claimed yet";

    /// <summary>
    /// Claim rows and movements are joined before walking, so their relative order is whatever the
    /// walk imposes, starting from supportLeft.
    /// </summary>
    public static List<LedgerRow> Compose(
        IEnumerable<ServiceClaimListDto> supportClaims,
        IEnumerable<FundingMovementDto> movements,
        decimal supportLeft)
        => LedgerRules.Walk(
            Lines(supportClaims).Select(l => AsClaim(l.Left, l.Right))
                .Concat(movements.Select(AsMovement)),
            supportLeft);

    /// <summary>
    /// The support the selected client's projection still earns, as virtual
    /// rows with negated amounts, dated to the end of each week. The negative
    /// ids keep the detail pane from treating a row as a claim or a movement.
    /// </summary>
    public static IEnumerable<FundingMovementDto> Projected(SupportProjectionDto? projection)
        => (projection?.Weeks ?? [])
            .Where(w => w.Amount != 0)
            .Select((w, i) => new FundingMovementDto
            {
                Id = -(i + 1),
                Kind = LedgerMovementKind.Projected,
                Date = w.WeekStart.AddDays(6),
                Amount = -w.Amount,
                Detail = ProjectedDetail(w),
                StatusDisplay = NotClaimedYet,
                Settled = false,
                Reference = w.Words,
            });

    /// <summary>What a proposed week's pane says, worked out from where its projection came from.</summary>
    public static string ProjectedDetail(ProjectedWeekDto w)
        => w.Source == ProjectedSource.Scheduled
            ? "Support, from the roster"
            : "Support, waiting for the claim run";

    /// <summary>
    /// Pairs each service claim with the IRD claim line for the same service
    /// document, payment information, claim dates and status. Each IRD line
    /// pairs at most once and is then not listed on its own; a claim with no
    /// partner reads null.
    /// </summary>
    public static List<(ServiceClaimListDto Left, ServiceClaimListDto? Right)> Lines(IEnumerable<ServiceClaimListDto> claims)
    {
        // The input is materialised once because it is walked twice below and again for the
        // result.
        var all = claims.ToList();
        var stamped = all.Where(c => c.IrdClaim).ToList();
        var taken = new HashSet<int>();
        var partners = new Dictionary<int, ServiceClaimListDto>();
        foreach (var own in all.Where(c => !c.IrdClaim))
        {
            // The first free IRD line that agrees on document, payment information, both claim
            // dates (by calendar day) and status wins, so with duplicates the earlier one in the
            // input pairs first.
            var match = stamped.FirstOrDefault(i =>
                !taken.Contains(i.Id)
                && i.ServiceDocumentId == own.ServiceDocumentId
                && i.PaymentInformationId == own.PaymentInformationId
                && i.ClaimStartDate.Date == own.ClaimStartDate.Date
                && i.ClaimEndDate.Date == own.ClaimEndDate.Date
                && i.Status == own.Status);
            if (match is null) continue;
            // Marking the match stops a second claim with identical keys from pairing the same IRD
            // line; that claim reads null instead.
            taken.Add(match.Id);
            partners[own.Id] = match;
        }
        // IRD lines already paired are dropped here so each shows only beside its claim; unpaired
        // IRD lines and every non-IRD claim stay, in input order.
        return all.Where(c => !taken.Contains(c.Id))
            .Select(c => ((ServiceClaimListDto, ServiceClaimListDto?))(c, partners.TryGetValue(c.Id, out var p) ? p : null))
            .ToList();
    }

    /// <summary>Whose account a week's payment went into, as the detail pane words it.</summary>
    public static string PaidInto(ServiceClaimListDto c, bool split)
        => split ? "Payee direct + IRD"
                : c.IrdClaim ? "IRD"
                : c.PayDirect switch
                {
                    true => "Payee direct",
                    false => "Client's account",
                    null => "Not recorded",
                };

    /// <summary>
    /// A projected row's date is its week's end, so the period shown runs back six days to the week
    /// start, and its reference text moves into the second text slot rather than the reference.
    /// </summary>
    private static LedgerMovement AsMovement(FundingMovementDto m)
    {
        // Projected rows take a "pr" key from the negated id, so id -1 becomes "pr1", while
        // recorded movements keep "mv" plus their id; the prefixes stop the two from sharing a
        // key.
        var projected = m.Kind == LedgerMovementKind.Projected;
        return new LedgerMovement(
            projected ? $"pr{-m.Id}" : $"mv{m.Id}",
            m.Kind,
            m.Date,
            m.Date,
            !projected,
            m.Counterparty ?? string.Empty,
            m.CounterpartyIsCrossClient,
            m.Detail,
            projected ? FundingText.Range(m.Date.AddDays(-6), m.Date) : string.Empty,
            m.Amount,
            0m,
            false,
            m.StatusDisplay,
            m.Settled,
            projected ? string.Empty : m.Reference,
            projected ? m.Reference : null,
            null,
            null,
            null,
            0m,
            false);
    }

    /// <summary>
    /// Settled means the claim has gone through: stopped, settled, or paid in
    /// repayment. Any other status is still in train.
    /// </summary>
    public static bool IsSettled(ServiceClaimListDto c)
        => c.Status is ServiceClaimStatus.Stopped
            or ServiceClaimStatus.Paid or ServiceClaimStatus.PaidInRepayment;

    /// <summary>
    /// The period a row covers — one day when its dates coincide, otherwise the
    /// whole range.
    /// </summary>
    private static string FundingPeriod(ServiceClaimListDto c)
        => c.ClaimStartDate == c.ClaimEndDate
            ? FundingText.Day(c.ClaimStartDate)
            : FundingText.Range(c.ClaimStartDate, c.ClaimEndDate);

    /// <summary>Rows shown.</summary>
    public static int Count(IReadOnlyCollection<LedgerRow> rows) => rows.Count;
}
