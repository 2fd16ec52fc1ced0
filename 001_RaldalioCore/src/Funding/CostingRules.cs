using System.Globalization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// The pure arithmetic of the funding calculator, and nothing else.
/// </summary>
/// <remarks>
/// <para>
/// Pure value domain. No entities, no UI, no I/O — drive it from whatever state
/// the caller has, and a test can drive it from eight numbers and a date.
/// </para>
/// <para>
/// A weekly rate is times a FIXED 52 in every calculator here.
/// </para>
/// </remarks>
public static class CostingRules
{
    //  The defaults.
    public const decimal WeeksInYear = 52m;
    public static readonly decimal[] Buffers = [0m, 5m, 10m];
    public static readonly decimal[] AdminPercentages = [10m, 15m, 20m];

    public const int MaxSetWeeks = 104;

    public static decimal PerYear(PurchaseFrequency frequency) => frequency switch
    {
        PurchaseFrequency.Weekly     => 52m,
        PurchaseFrequency.Fortnightly => 26m,
        PurchaseFrequency.Monthly    => 12m,
        PurchaseFrequency.Quarterly  => 4m,
        PurchaseFrequency.Annually   => 1m,
        _ => 0m,
    };

    // The lines costed as nights a week rather than hours.
    public static bool IsSleepover(CostingLineKind kind) =>
        kind is CostingLineKind.OurSleepover or CostingLineKind.ContractorSleepover;

    // The two lines that are ours.
    public static bool IsOurs(CostingLineKind kind) =>
        kind is CostingLineKind.OurSupport or CostingLineKind.OurSleepover;

    /// <summary>Weekly from one line.</summary>
    /// <remarks>
    /// Support is <c>hours × rate</c> every week. Everything else is a yearly
    /// figure divided by the FIXED 52.
    /// </remarks>
    public static decimal Weekly(CostingLine line) =>
        line.IsSupport ? line.Hours * line.Rate : line.Amount * PerYear(line.Frequency) / 52m;

    /// <summary>Weeks left until the authorisation ends.</summary>
    /// <remarks>The end date itself is still funded. Floored at zero.</remarks>
    public static decimal WeeksLeft(DateTime from, DateTime authorisationEnd)
    {
        // The end date counts as a funded day, so from == end gives 1 day (1/7 week), and a span
        // of 14 calendar days ending on the end date gives 15/7 weeks.
        var days = (authorisationEnd.Date - from.Date).Days + 1;
        return (days > 0 ? days : 0) / 7m;
    }

    /// <summary>The day the unclaimed rest of the authorisation begins.</summary>
    public static DateTime RestStart(DateTime today, DateTime authorisationStart, DateTime? lastSupportClaimEnd)
    {
        // From the day after the last thing you already claimed, not from today.
        var rest = lastSupportClaimEnd.HasValue
            ? lastSupportClaimEnd.Value.Date.AddDays(1)
            : today.Date;
        // A last claim ending before the authorisation started, or no claim with today before it,
        // still starts the rest on the first authorised day.
        return rest < authorisationStart.Date ? authorisationStart.Date : rest;
    }

    /// <summary>The span the remainder is on, and whether the request has run past the end.</summary>
    public static CostingSpan SpanOf(
        CostingMode mode,
        DateTime? setFrom, int? setWeeks,
        DateTime today,
        DateTime authorisationStart, DateTime authorisationEnd,
        DateTime? lastSupportClaimEnd)
    {
        var end = authorisationEnd.Date;
        var restStart = RestStart(today, authorisationStart, lastSupportClaimEnd);

        switch (mode)
        {
            case CostingMode.RestOfAuthorisation:
                return new CostingSpan(restStart, end, WeeksLeft(restStart, end), false);
            case CostingMode.SetWeeks:
                var from = setFrom?.Date ?? restStart;
                if (from < authorisationStart.Date)
                    from = authorisationStart.Date;
                // Cut short at the end of the authorisation, and say so.
                var asSet = from.AddDays(7 * Math.Max(0, setWeeks ?? 0) - 1);
                var to = asSet > end ? end : asSet;
                // The flag is true only when the requested span ran past the authorisation end and
                // was cut back to it.
                return new CostingSpan(from, to, WeeksLeft(from, to), asSet > end);
            default:
                // Any mode other than the two above costs the whole authorisation as a fixed
                // 52-week year, whatever its real length.
                return new CostingSpan(authorisationStart.Date, end, WeeksInYear, false);
        }
    }

    /// <summary>The whole calculation.</summary>
    public static CostingResult WorkOut(CostingInput input)
    {
        var inYear = input.Mode == CostingMode.WholeYear;
        // Negative weeks left are treated as none, so nothing recurring is charged against a span
        // that has already ended.
        var weeks = inYear ? WeeksInYear : Math.Max(0m, input.WeeksLeft);
        // Admin comes out of the annual allocation only in the in-year mode; otherwise the amount
        // left is taken as already net of it.
        var admin = inYear ? input.AnnualAllocation * input.AdminPercentage / 100m : decimal.Zero;
        var left = inYear ? input.AnnualAllocation - admin : input.LeftOnAuthorisation;

        var others = input.Lines.Where(l => !l.IsSupport).ToList();
        var ours = input.Lines.Where(l => l.IsSupport).ToList();

        var recurring = others.Sum(Weekly);
        // One-off amounts are paid once in the span, not per week. PerYear has no case for OneOff,
        // so they add nothing to the weekly recurring figure.
        var oneOff = others.Where(e => e.Frequency == PurchaseFrequency.OneOff).Sum(e => e.Amount);
        var anyAmount = ours.Sum(Weekly);

        var spentRecurring = recurring * weeks + oneOff;
        var spentOurSupport = anyAmount * weeks;

        // The buffer is a percentage of what is left, and is zero when nothing is left rather than
        // going negative.
        var buffer = Math.Max(0m, left) * input.BufferPercentage / 100m;
        var spare = left - spentRecurring - spentOurSupport - buffer;

        return new CostingResult(
            weeks, admin, left,
            recurring, oneOff,
            spentRecurring, anyAmount, spentOurSupport,
            ours.Where(s => !s.IsSleepover).Sum(s => s.Hours),
            buffer, spare,
            spare < 0 ? CostingVerdict.Over
                : spare < buffer ? CostingVerdict.Tight
                : CostingVerdict.Within,
            ours.Where(s => s.IsSleepover).Sum(s => s.Hours));
    }

    /// <summary>The hours-a-week answer, for the calculator.</summary>
    public static decimal HoursAWeekFor(CostingResult result, decimal ourRate) =>
        ourRate <= 0m || result.Weeks <= 0m ? 0m : result.Spare / result.Weeks / ourRate;

    /// <summary>What a costing puts on the plan.</summary>
    public static IReadOnlyList<PlannedFromCosting> ToPlanned(IEnumerable<CostingLine> lines) => lines
        .Where(l => !string.IsNullOrWhiteSpace(l.Name) || l.IsSupport)
        .Select(l => l.Kind switch
        {
            CostingLineKind.OurSupport => new PlannedFromCosting(
                "Support, " + Hours(l.Hours) + " hours a week",
                PurchaseCategory.DirectSupport, Math.Round(l.Hours * l.Rate, 2), PurchaseFrequency.Weekly, true),
            CostingLineKind.Contractor => new PlannedFromCosting(
                (string.IsNullOrWhiteSpace(l.Name) ? "Contractor" : l.Name.Trim()) + ", " + Hours(l.Hours) + " hours a week",
                PurchaseCategory.OneToOneSupport, Math.Round(l.Hours * l.Rate, 2), PurchaseFrequency.Weekly, true),
            CostingLineKind.OurSleepover => new PlannedFromCosting(
                "Sleepovers, " + Nights(l.Hours) + " a week",
                PurchaseCategory.DirectSupport, Math.Round(l.Hours * l.Rate, 2), PurchaseFrequency.Weekly, true),
            CostingLineKind.ContractorSleepover => new PlannedFromCosting(
                (string.IsNullOrWhiteSpace(l.Name) ? "Contractor" : l.Name.Trim()) + ", sleepovers, " + Nights(l.Hours) + " a week",
                PurchaseCategory.OneToOneSupport, Math.Round(l.Hours * l.Rate, 2), PurchaseFrequency.Weekly, true),
            _ => new PlannedFromCosting(l.Name.Trim(), l.Category, Math.Round(l.Amount, 2), l.Frequency, false),
        }).ToList();

    /// <summary>The work of copying a costing onto a plan, which already has things on it.</summary>
    public static IReadOnlyList<PlanCopyStep> PlanCopy(
        IReadOnlyList<ExistingPlanned> active,
        IEnumerable<CostingLine> lines)
    {
        var plan = new List<PlanCopyStep>();
        var used = new HashSet<int>();

        foreach (var want in ToPlanned(lines))
        {
            //  Most often nothing changed but the weekly amount, and the row is
            //  still the right one to say so on. Failing that it is simply the
            //  row we had for it — by name, or for support the same kind.
            var still = active.FirstOrDefault(p => !used.Contains(p.Id)
                    && string.Equals(p.Name.Trim(), want.Name, StringComparison.OrdinalIgnoreCase))
                ?? (want.IsSupport
                    ? active.FirstOrDefault(p => !used.Contains(p.Id)
                        && p.Category == want.Category
                        && SaysSleepover(p.Name) == SaysSleepover(want.Name))
                    : null);

            if (still is null)
            {
                plan.Add(new PlanCopyStep(PlanCopyKind.Add, null, want));
                continue;
            }

            // Each existing row can be claimed by one wanted line only, so two wanted lines never
            // both update the same row.
            used.Add(still.Id);
            // The name comparison here is exact, so a change of case alone is still reported as an
            // update.
            var same = still.Name.Trim() == want.Name && still.Category == want.Category
                       && still.Amount == want.Amount && still.Frequency == want.Frequency;
            plan.Add(new PlanCopyStep(same ? PlanCopyKind.Same : PlanCopyKind.Change, still, want));
        }

        // Every active row that no wanted line claimed is stopped; its own values are carried as
        // Wanted so the step always has one.
        foreach (var old in active.Where(p => !used.Contains(p.Id)))
            plan.Add(new PlanCopyStep(PlanCopyKind.Stop, old,
                new PlannedFromCosting(old.Name, old.Category, old.Amount, old.Frequency, false)));

        return plan;
    }

    private static string Hours(decimal hours) => hours.ToString("0.##", CultureInfo.InvariantCulture);
    private static string Nights(decimal nights) => Hours(nights) + (nights == 1 ? " night" : " nights");

    /// <summary>Whether a name says it is a sleepover.</summary>
    public static bool SaysSleepover(string name) =>
        name.Contains("sleepover", StringComparison.OrdinalIgnoreCase)
        || name.Contains("sleep over", StringComparison.OrdinalIgnoreCase);
}

/// <summary>One line as the work of copying a costing puts on a plan.</summary>
/// <remarks>
/// Support lines are worked out from hours × rate, so they only ever go onto a
/// plan as weekly support.
/// </remarks>
public sealed record PlannedFromCosting(string Name, PurchaseCategory Category, decimal Amount, PurchaseFrequency Frequency, bool IsSupport);

/// <summary>
/// One row already on the plan, in the shape the copy works with.
/// </summary>
/// <remarks>
/// "Already there" has to mean "active", because the copy is what retires
/// whatever the costing no longer asks for.
/// </remarks>
public sealed record ExistingPlanned(int Id, string Name, PurchaseCategory Category, decimal Amount, PurchaseFrequency Frequency);

/// <summary>One thing the copy will do on the plan.</summary>
public sealed record PlanCopyStep(PlanCopyKind Kind, ExistingPlanned? Existing, PlannedFromCosting Wanted);
