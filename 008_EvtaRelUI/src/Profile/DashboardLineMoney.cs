/*
 * Builds one service line's money summary for the dashboard. LoadAsync reads the line, checks
 * whether the user may read claims, picks the current allocation or else the most recently ended
 * one, and turns its claims into labelled facts and ring percentages. Closed, Unfunded and Failed
 * are the shapes returned when claims are hidden, no allocation is found, or a read fails, each
 * with zero percentages and nothing remaining.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Modules;
using Raldalio.Client.Funding;
using Raldalio.Client.Modules;
using Raldalio.Client.Profile;
using System.Runtime.CompilerServices;

namespace EvtaRel.UI.Profile;

/// Where the plan stands, and how claims draw on it.
///
/// Ring segments are sized against the client's spending money, not the whole allocation.
public sealed record DashboardLineMoney(
    int LineId,
    int? DocumentId,
    bool IsFunded,
    bool CanAddClaims,
    IReadOnlyList<FundingFact> Facts,
    double SpentPercent,
    double PendingPercent,
    decimal Remaining,
    bool IsOverspending,
    string? LoadFailure)
{
    /// Set where the user may not read claims, so only the hours are shown.
    public bool ClaimsClosed { get; init; }

    /// <summary>
    /// Keeps the hours facts but has no document, so the ring stays empty.
    /// </summary>
    public static DashboardLineMoney Closed(int lineId, IReadOnlyList<FundingFact> hours) =>
        new(lineId, null, false, false, hours, 0, 0, 0, false, null) { ClaimsClosed = true };

    /// <summary>
    /// LoadAsync sets this from ClientFundingRules.Between only when no allocation is current,
    /// including when an ended one is shown.
    /// </summary>
    public string? Between
    {
        get;
        init;
    }

    /// The end date of the last allocation, where none is current and the ring shows that one.
    public DateTime? EndedOn { get; init; }

    /// The projected support's share of the ring, capped to the room left after paid and pending.
    public double ProjectedPercent { get; init; }

    /// <summary>
    /// A null projection or any exception counts as zero, so a failed projection never fails the
    /// whole load.
    /// </summary>
    static async Task<decimal> ProjectedTotalAsync(IRaldalioApiClient api, int documentId)
    {
        try
        {
            return (await api.GetSupportProjectionAsync(documentId))?.Total ?? 0;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public static async Task<DashboardLineMoney> LoadAsync(IRaldalioApiClient api, int lineId, DateTime today)
    {
        var line = await api.GetServiceLineByIdAsync(lineId);
        if (line is null) return Failed(lineId, "This line could not be read.");

        List<FundingFact> hoursFacts = [];
        // Hours are added only when positive; the "0.#" format shows 37.5 as "37.5 hrs a week" and
        // 38 as "38 hrs a week".
        if (line.CurrentWeeklyHours is { } weekly && weekly > 0)
            hoursFacts.Add(new("Hours authorised", $"{weekly:0.#} hrs a week"));

        // The permission check comes after the hours fact is built so that Closed can still show
        // it.
        if (!await ReadsClaimsAsync(api)) return Closed(lineId, hoursFacts);

        var allocations = ProfileFunding.Chips([line], today).Where(c => c.LineId == lineId).ToList();
        var running = allocations.FirstOrDefault(c => c.State == "Current");
        // An ended allocation is looked for only when none is current, and it must have ended
        // before today's date.
        var lastEnded = running is not null ? null : allocations.Where(c => c.State == "Ended" && c.EndDate.Date < today.Date).OrderByDescending(c => c.EndDate).FirstOrDefault();
        var between = running is null ? ClientFundingRules.Between(line.Documents, today) : null;

        // From here on, running holds whichever allocation was found, and a non-null lastEnded
        // marks the ended case.
        if ((running ??= lastEnded) is null)
        {
            hoursFacts.Add(new("Allocation", "None", line.AllowsClaims ? "muted" : null));
            return Unfunded(lineId, hoursFacts) with { Between = between };
        }

        // The projection call starts before claims are awaited, so the two requests overlap; ended
        // allocations get no projection.
        var projected = lastEnded is null ? ProjectedTotalAsync(api, running.DocumentId) : Task.FromResult(0m);
        var claims = await api.GetClaimsForDocumentAsync(running.DocumentId);
        if (claims is null)
            return Failed(lineId, lastEnded is null
                ? "The current service authorisation could not be read."
                : "The last service authorisation could not be read.");
        var pots = claims.Pots;
        var (paid, pending, _) = ClientFundingRules.RingSegments(pots, ClientFundingRules.Counted(claims));
        var (paceWord, paceClass) = ClientFundingRules.Pace(claims, today);

        decimal projectedTotal = await projected;
        // For example, 1,000 support left with 300 projected leaves 700; a negative value is
        // tagged "bad".
        decimal remaining = pots.SupportLeft - projectedTotal;
        List<FundingFact> facts =
        [
            .. hoursFacts,
            new("Allocation", FundingText.Money(pots.AnnualAllocation)),
            new("Paid", FundingText.Money(paid)),
            new("Pending", FundingText.Money(pending), pending > 0 ? "warn" : null),
        ];
        if (projectedTotal > 0)
            facts.Add(new("Projected", FundingText.Money(projectedTotal), "warn"));
        facts.Add(new("Left", FundingText.Money(remaining), remaining < 0 ? "bad" : null));
        facts.Add(new("Pace", paceWord, paceClass));

        // Adding claims and overspending apply only to a current allocation. ProjectedPercent
        // fills only the room left in the ring: with 60% paid, 30% pending and 25% projected, it
        // is capped at 10.
        return new(lineId, running.DocumentId, true, lastEnded is null && running.AllowsClaims, facts,
                   Percent(paid, pots.Spendable), Percent(pending, pots.Spendable),
                   remaining, lastEnded is null && claims.SpendRate?.IsOverspending == true, null)
        {
            ProjectedPercent = Math.Min(Percent(projectedTotal, pots.Spendable),
                Math.Max(0, 100 - Percent(paid, pots.Spendable) - Percent(pending, pots.Spendable))),
            Between = between,
            EndedOn = lastEnded?.EndDate.Date,
        };
    }

    /// <summary>
    /// Any exception or missing permissions is treated as having no claim access.
    /// </summary>
    static async Task<bool> ReadsClaimsAsync(IRaldalioApiClient api)
    {
        try
        {
            var me = await api.GetCurrentUserPermissionsAsync();
            if (me is null) return false;
            return ReadsClaims(me, null);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool ReadsClaims(UserPermissionsDto me, ModuleLookups? owners = null)
        => ClientFundingRules.ReadsClaims(me.IsAdministrator, me.HasPermission, ModuleSurfaces.SetOf(me), owners);

    /// <summary>
    /// A zero or negative whole gives 0, and the result is clamped to 0–100; for example, 250 of
    /// 1000 gives 25.
    /// </summary>
    static double Percent(decimal part, decimal whole)
        => whole <= 0 ? 0 : Math.Clamp((double)(part / whole) * 100, 0, 100);

    public static DashboardLineMoney Failed(int lineId, string failure)
        => new(lineId, null, false, false, [], 0, 0, 0, false, failure);

    public static DashboardLineMoney Unfunded(int lineId, IReadOnlyList<FundingFact> facts)
        => new(lineId, null, false, false, facts, 0, 0, 0, false, null);
}
