/*
 * Holds a costing while it is edited, built either from live planned purchases (Now) or from a
 * saved costing (From). Its Lines list is the shared state: Expenses and Support are filtered
 * views of it, Copy clones it, and ToRequest, CostingLines and Input project it outward. Matches
 * compares the draft with a saved costing field by field.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A costing as the planning card holds it while it's being drawn up: the
/// saved shape (<see cref="FundingCostingDto"/>), with the expense rows read
/// apart from the support rows, and with the live Now one available alongside.
/// </summary>
public sealed class CostingDraft
{
    /// <summary>
    /// From carries the saved Id. Copy keeps it except on the Now draft, and ToRequest never sends
    /// it.
    /// </summary>
    public int? Id { get; set; }
    public bool IsNow { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Note { get; set; }
    public CostingMode Mode { get; set; }
    public DateTime? SetFrom { get; set; }
    public int? SetWeeks { get; set; }
    public decimal AnnualAllocation { get; set; }
    public decimal AdminPercentage { get; set; }
    /// <summary>
    /// A new draft starts at a 5% buffer. Now never sets the buffer, so a Now draft keeps 5, while
    /// From overwrites it with the saved value.
    /// </summary>
    public decimal BufferPercentage { get; set; } = 5m;

    public List<CostingDraftLine> Lines { get; set; } = new();

    public IEnumerable<CostingDraftLine> Expenses => Lines.Where(l => l.Kind == CostingLineKind.Expense);
    /// <summary>
    /// Everything that is not an expense counts here, so sleepover lines appear under Support
    /// alongside support-worker lines.
    /// </summary>
    public IEnumerable<CostingDraftLine> Support => Lines.Where(l => l.Kind != CostingLineKind.Expense);

    /// <summary>The live Now costing, as it stands today.</summary>
    public static CostingDraft Now(decimal allocation, decimal adminPercentage,
        IEnumerable<PlannedPurchaseDto> planned, decimal ourRate, decimal ourSleepoverRate = 0m)
    {
        // Now leaves SetFrom and SetWeeks null and keeps the default buffer.
        var draft = new CostingDraft { IsNow = true, Name = "Now", Mode = CostingMode.Live, AnnualAllocation = allocation, AdminPercentage = adminPercentage };
        // Inactive purchases are skipped entirely.
        foreach (var i in planned.Where(p => p.IsActive))
        {
            // The purchase's spend per week; a "weekly hours" purchase has none.
            var weekly = i.Frequency == PurchaseFrequency.WeeklyHours ? 0m
                : i.Amount * CostingRules.PerYear(i.Frequency) / 52m;
            // An hours package that names sleepovers goes in as sleepovers at the
            // sleepover rate; any other hours package as support at our card rate.
            // Everything else stays an expense. An hours package is a DirectSupport purchase:
            // CostingRules.ToPlanned puts our support and sleepovers on the plan as DirectSupport.
            if (i.Category == PurchaseCategory.DirectSupport && CostingRules.SaysSleepover(i.Name) && ourSleepoverRate > 0 && weekly > 0)
            {
                // Hours are the weekly spend divided by the sleepover rate, rounded to two places.
                // For example, 300 a week at a rate of 240 gives 1.25.
                draft.Lines.Add(new CostingDraftLine
                {
                    Kind = CostingLineKind.Sleepover,
                    Name = "Sleepovers",
                    Hours = Math.Round(weekly / ourSleepoverRate, 2),
                    Rate = ourSleepoverRate,
                    FromPlan = true,
                });
            }
            else if (i.Category == PurchaseCategory.DirectSupport && !CostingRules.SaysSleepover(i.Name) && ourRate > 0 && weekly > 0)
            {
                // For example, 100 a week at a rate of 35 gives 2.857…, stored as 2.86. A
                // DirectSupport purchase lands in the expense branch below if the matching rate is
                // zero or its weekly spend is zero, as with a WeeklyHours purchase. It then keeps
                // its own amount and frequency.
                draft.Lines.Add(new CostingDraftLine
                {
                    Kind = CostingLineKind.Support,
                    Name = "Support worker",
                    Hours = Math.Round(weekly / ourRate, 2),
                    Rate = ourRate,
                    FromPlan = true,
                });
            }
            else
                draft.Lines.Add(new CostingDraftLine
                {
                    Kind = CostingLineKind.Expense,
                    Name = i.Name, Category = i.Category,
                    Amount = i.Amount, Frequency = i.Frequency,
                    FromPlan = true,
                });
        }
        // Lines keep the order of the active purchases.
        return draft;
    }

    /// <summary>
    /// Lines are rebuilt field by field, so FromPlan stays false and IsNow stays false on a loaded
    /// costing.
    /// </summary>
    public static CostingDraft From(FundingCostingDto saved) => new()
    {
        Id = saved.Id,
        Name = saved.Name,
        Note = saved.Note,
        Mode = saved.Mode,
        SetFrom = saved.SetFrom,
        SetWeeks = saved.SetWeeks,
        AnnualAllocation = saved.AnnualAllocation,
        AdminPercentage = saved.AdminPercentage,
        BufferPercentage = saved.BufferPercentage,
        Lines = saved.Lines.Select(l => new CostingDraftLine
        {
            Kind = l.Kind, Name = l.Name, Category = l.Category,
            Amount = l.Amount, Frequency = l.Frequency,
            Hours = l.Hours, Rate = l.Rate,
        }).ToList(),
    };

    /// <summary>An unsaved copy of anything held — for Now / Copy / Build-up.</summary>
    public CostingDraft Copy(string? name = null) => new()
    {
        Id = IsNow ? null : Id,
        Name = name ?? Name,
        Note = Note,
        Mode = Mode,
        SetFrom = SetFrom,
        SetWeeks = SetWeeks,
        AnnualAllocation = AnnualAllocation,
        AdminPercentage = AdminPercentage,
        BufferPercentage = BufferPercentage,
        Lines = Lines.Select(l => l with { }).ToList(),
    };

    /// <summary>
    /// The name is trimmed on the way out. IsNow and FromPlan are not part of the request.
    /// </summary>
    public SaveFundingCostingRequest ToRequest() => new()
    {
        Name = Name.Trim(),
        Note = Note,
        Mode = Mode,
        SetFrom = SetFrom,
        SetWeeks = SetWeeks,
        AnnualAllocation = AnnualAllocation,
        AdminPercentage = AdminPercentage,
        BufferPercentage = BufferPercentage,
        Lines = Lines.Select(l => new FundingCostingLineDto
        {
            Kind = l.Kind, Name = l.Name, Category = l.Category,
            Amount = l.Amount, Frequency = l.Frequency,
            Hours = l.Hours, Rate = l.Rate,
        }).ToList(),
    };

    /// <summary>
    /// Each draft line becomes a CostingLine with the same kind, name, category, amount, frequency,
    /// hours and rate, in list order.
    /// </summary>
    public IReadOnlyList<CostingLine> CostingLines() => Lines
        .Select(l => new CostingLine(l.Kind, l.Name, l.Category, l.Amount, l.Frequency, l.Hours, l.Rate))
        .ToList();

    /// <summary>
    /// The two remaining-authorisation figures come from the caller; everything else comes from the
    /// draft as it stands.
    /// </summary>
    public CostingInput Input(decimal leftOnAuthorisation, decimal weeksLeft) => new(
        Mode, AnnualAllocation, AdminPercentage, BufferPercentage,
        CostingLines(), leftOnAuthorisation, weeksLeft);

    /// <summary>
    /// A null note equals an empty one, and SetFrom/SetWeeks only count in BuildUp mode. Lines are
    /// paired by position, so reordering them reads as a change. The draft's name is trimmed but
    /// the saved name is not.
    /// </summary>
    public bool Matches(FundingCostingDto saved) =>
        Name.Trim() == saved.Name
        && (Note ?? string.Empty) == (saved.Note ?? string.Empty)
        && Mode == saved.Mode
        && (Mode != CostingMode.BuildUp || (SetFrom == saved.SetFrom && SetWeeks == saved.SetWeeks))
        && AnnualAllocation == saved.AnnualAllocation
        && AdminPercentage == saved.AdminPercentage
        && BufferPercentage == saved.BufferPercentage
        && Lines.Count == saved.Lines.Count
        && Lines.Zip(saved.Lines).All(p =>
            p.First.Kind == p.Second.Kind && p.First.Name == p.Second.Name
            && p.First.Category == p.Second.Category && p.First.Amount == p.Second.Amount
            && p.First.Frequency == p.Second.Frequency && p.First.Hours == p.Second.Hours
            && p.First.Rate == p.Second.Rate);
}
