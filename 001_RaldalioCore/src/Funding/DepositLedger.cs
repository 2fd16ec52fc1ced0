using System.Globalization;
using Raldalio.Core.Enums;
using Raldalio.Core.Utils;

namespace Raldalio.Core.Funding;

/// <summary>
/// One movement of money the provider holds for a client. The balance is never stored; it is
/// walked from the movements.
/// </summary>
public readonly record struct DepositMovement(
    string Id,
    DateTime Date,
    string What,
    string Detail,
    string Reference,
    decimal Amount,
    string? BankReference = null);

/// <summary>
/// Balance is the running total after this movement, not the movement's own amount.
/// </summary>
public readonly record struct DepositRow(DepositMovement Movement, decimal Balance);

/// <summary>
/// Deposited and Drawn are both zero or positive; Drawn holds outgoing amounts with the sign turned
/// over.
/// </summary>
public readonly record struct DepositFigures(decimal Unspent, decimal Deposited, decimal Drawn);

/// <summary>A refund of <see cref="Amount"/> against <see cref="Unspent"/>, as weighed.</summary>
public readonly record struct RefundWeighing(decimal Amount, decimal Unspent);

/// <summary>The words a weighed refund meets (<c>null</c> when none), with its figures.</summary>
public readonly record struct RefundGuidance(string? Refusal, decimal Amount, decimal Unspent);

public static class DepositRules
{
    /// <summary>
    /// The fewest characters a typed reason must have.
    /// </summary>
    public const int ReasonFloor = 12;

    /// <summary>
    /// The line the client's deposit carries when money is moved to a funding line, written once
    /// so every place that shows it spells it the same way.
    /// </summary>
    public const string MovedToFundingLine = "Moved to a funding line";

    /// <summary>
    /// The line the stop tells an operator with a line still waiting their decision, written once
    /// so every place that shows it tells the same reason.
    /// </summary>
    public const string ExitStopBody =
        "Somebody has to say what happens to it before the exit can be completed.";

    /// <summary>
    /// The movements in the one order the balance is read — date, then the id — each carrying
    /// the balance after it, rounded to cents as it is accumulated.
    /// </summary>
    public static List<DepositRow> Walk(IEnumerable<DepositMovement> movements)
    {
        // Captured by the Select below, so the rows are read in sorted order only once, by the
        // ToList; enumerating the query a second time would carry the total on from the first
        // pass.
        decimal running = 0m;
        // The id is compared ordinally as a tiebreak so two movements on the same date always walk
        // in the same order, whatever the culture.
        return movements.OrderBy(m => m.Date).ThenBy(m => m.Id, StringComparer.Ordinal)
            .Select(m =>
            {
                // Rounding each step keeps every shown balance at cents; 10.005 then 0.004 gives
                // 10.01 then 10.01, not the 10.009 an unrounded sum would show.
                running = decimal.Round(running + m.Amount, 2, MidpointRounding.AwayFromZero);
                return new DepositRow(m, running);
            })
            .ToList();
    }

    /// <summary>
    /// What is held, given in and given back — the sums of the movements, rounded to cents.
    /// The unspent figure is not clamped: it may be negative.
    /// </summary>
    public static DepositFigures Figures(IEnumerable<DepositMovement> movements)
    {
        // Materialised once so the two sums below read the same movements.
        var all = movements.ToList();
        // Zero amounts fall in neither sum.
        var deposited = all.Where(m => m.Amount > 0m).Sum(m => m.Amount);
        var drawn = all.Where(m => m.Amount < 0m).Sum(m => -m.Amount);
        // Unspent comes from the unrounded sums, so it can differ by a cent from Deposited less
        // Drawn as shown.
        return new(
            Unspent: Math.Round(deposited - drawn, 2, MidpointRounding.AwayFromZero),
            Deposited: Math.Round(deposited, 2, MidpointRounding.AwayFromZero),
            Drawn: Math.Round(drawn, 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// Any kind not named here reads "Movement" rather than failing.
    /// </summary>
    public static string Label(DepositMovementKind kind) => kind switch
    {
        DepositMovementKind.Received => "Received",
        DepositMovementKind.Refunded => "Refunded",
        _ => "Movement",
    };

    /// <summary>
    /// An outcome not named here reads "Recorded".
    /// </summary>
    public static string Label(DepositExitOutcome outcome) => outcome switch
    {
        DepositExitOutcome.RefundedToClient => "Refunded to the client",
        DepositExitOutcome.TransferredToAnotherProvider => "Transferred to another provider",
        DepositExitOutcome.RetainedByWrittenAgreement => "Retained by written agreement",
        _ => "Recorded",
    };

    /// <summary>
    /// Why a refund cannot be journalled, or <c>null</c> when it can. A refund only ever moves
    /// money that has been given in and not taken.
    /// </summary>
    public static string? RefundRefusal(decimal amount, decimal unspent)
    {
        // Zero and negative amounts are refused with the expected format.
        if (amount <= 0m) return "The amount to refund reads like 500.00.";
        // A refund equal to the unspent balance is allowed and empties it; when nothing is
        // unspent, every refund is refused here.
        if (amount > unspent)
            return $"A refund cannot be for more than the unspent balance — ${unspent:N2} is held.";
        return null;
    }

    /// <summary>A refund weighed against what is unspent, for <see cref="Describe"/> to put in words.</summary>
    public static RefundWeighing AdministerRefund(decimal amount, decimal unspent) => new(amount, unspent);

    /// <summary>The refusal a refund meets, with the figures it was weighed on; none when it may go ahead.</summary>
    public static RefundGuidance Describe(RefundWeighing weighed) =>
        new(RefundRefusal(weighed.Amount, weighed.Unspent), weighed.Amount, weighed.Unspent);

    /// <summary>
    /// What a reason lacks against <paramref name="minimum"/> characters (how many it has so far),
    /// or <c>null</c> when it is long enough.
    /// </summary>
    public static string? ReasonMinimumCharacters(string? reason, int minimum)
    {
        var length = reason?.Trim().Length ?? 0;
        if (length >= minimum) return null;
        return length == 0 ? "nothing is written yet" : $"{length} so far";
    }

    /// <summary>
    /// What a decision has to carry before it is agreed: a reason of at least
    /// <see cref="ReasonFloor"/> characters.
    /// </summary>
    public static string? ReasonRefusal(string? reason) =>
        !string.IsNullOrWhiteSpace(reason) && reason.Trim().Length >= ReasonFloor
            ? null
            : $"Say why — {ReasonFloor} characters or more. It is kept with the entry and never shown to a client.";

    /// <summary>
    /// What stops an exit while some money is unspent, or <c>null</c> when nothing is.
    /// </summary>
    public static string? ExitStop(decimal unspent, DateTime endsOn, Func<decimal, string> money) =>
        unspent <= 0m ? null
        : $"{money(unspent)} is unspent and the service ends on {endsOn.ToString("d MMM yy", Nz)}.";

    /// <summary>
    /// Whether an unspent deposit stops an exit being finalised: money is unspent and no exit
    /// decision has been made.
    /// </summary>
    public static bool ExitIsStopped(decimal unspent, bool hasExitDecision) =>
        unspent > 0m && !hasExitDecision;

    /// <summary>
    /// Whether one line's decision is written — its exit document among the decided ones.
    /// A line with no exit document is not decided.
    /// </summary>
    public static bool ExitIsDecided(int? exitDocumentId,
        IReadOnlyCollection<int> decidedExitIds) =>
        exitDocumentId is int id && decidedExitIds.Contains(id);

    /// <summary>
    /// Whether every line still waiting has its decision written — and only when some line is
    /// waiting at all.
    /// </summary>
    public static bool EveryExitDecided(IReadOnlyCollection<int> waitingExitIds,
        IReadOnlyCollection<int> decidedExitIds) =>
        waitingExitIds.Count > 0 && waitingExitIds.All(decidedExitIds.Contains);

    /// <summary>
    /// Whether the line being exited is the client's last live one: every other line of the
    /// client has already exited.
    /// </summary>
    public static bool ClosesLastLiveLine(int exitingLineId, IEnumerable<(int LineId,
        ServiceLineStatus Status)> clientLines) =>
        clientLines.All(l => l.LineId == exitingLineId || l.Status == ServiceLineStatus.Exited);

    /// <summary>
    /// Both Label switches and ExitStop read dates through this one culture, so the wording does
    /// not depend on the machine's culture.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;
}
