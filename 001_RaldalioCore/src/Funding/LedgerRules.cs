using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// Reading a client's account.
/// </summary>
public static class LedgerRules
{
    /// <summary>What stands in place of a counterparty the viewer may not see.</summary>
    public const string CounterpartyWithheld = "Not shown";

    /// <summary>
    /// The readings of the ledger pane; all four are the same statement.
    /// </summary>
    public static readonly string[] Readings = ["ledger", "admin", "statement", "accrual"];

    /// <summary>The pane <c>id</c>.</summary>
    public const string PaneKey = "ledger";

    /// <summary>
    /// Every movement in date order, each settled one with the running balance that stood
    /// after it, working back from the closing balance.
    /// </summary>
    /// <remarks>
    /// Movements on the same date are ordered by id, so the same account always renders the
    /// same balance column.
    /// </remarks>
    public static List<LedgerRow> Walk(IEnumerable<LedgerMovement> movements, decimal closingBalance)
    {
        var all = movements.ToList();
        // Settled amounts are summed to find the balance before the first movement: a closing 100
        // with settled +30 and −10 starts the walk at 80.
        decimal futureEffect = all.Where(m => m.Settled).Sum(m => m.Amount);
        decimal balance = closingBalance - futureEffect;

        // Ordinal comparison keeps the tie-break on id independent of culture.
        var ordered = all.OrderBy(m => m.Date).ThenBy(m => m.Id, StringComparer.Ordinal).ToList();

        var balances = new Dictionary<string, decimal>(StringComparer.Ordinal);
        foreach (LedgerMovement current in ordered)
        {
            // Unsettled movements take no part in the balance and get a null balance below.
            if (!current.Settled)
            {
                continue;
            }
            // Rounding at each step keeps every running balance to cents, away from zero at the
            // midpoint.
            balance = Math.Round(balance + current.Amount, 2, MidpointRounding.AwayFromZero);
            // Ids are assumed unique; a repeated id keeps only the later balance and both rows
            // show it.
            balances[current.Id] = balance;
        }

        return ordered
            .Select(m => new LedgerRow(m, m.Settled && balances.TryGetValue(m.Id, out decimal b) ? b : null))
            .ToList();
    }

    /// <summary>
    /// The statement: settled rows only.
    /// </summary>
    public static List<LedgerRow> Statement(IEnumerable<LedgerRow> ledger)
        => ledger.Where(r => r.Movement.Settled).ToList();

    /// <summary>
    /// Whether a counterparty may be named: always, unless the movement is cross-client,
    /// in which case only finance sees it.
    /// </summary>
    public static bool MaySeeCounterparty(LedgerMovement movement, LedgerViewer viewer)
        => !movement.CounterpartyIsCrossClient || viewer == LedgerViewer.Finance;

    /// <summary>Where a movement opens: its claim, while one is recorded.</summary>
    public static string? Opens(LedgerMovement movement)
        => movement.ClaimId is { } id ? $"view:claim:{id}" : null;

    /// <summary>An amount with a leading minus or plus sign, not accounting brackets.</summary>
    public static string Signed(decimal amount, Func<decimal, string> money)
        => (amount < 0 ? "− " : "+ ") + money(Math.Abs(amount));

    /// <summary>
    /// Any kind not listed falls back to the generic label rather than throwing.
    /// </summary>
    public static string KindLabel(LedgerMovementKind kind) => kind switch
    {
        LedgerMovementKind.Claim => "Claim",
        LedgerMovementKind.Adjustment => "Adjustment",
        LedgerMovementKind.Receipt => "Receipt",
        LedgerMovementKind.Credit => "Credit",
        LedgerMovementKind.WriteOff => "Write-off",
        LedgerMovementKind.Projected => "Projected",
        _ => "Movement",
    };
}
