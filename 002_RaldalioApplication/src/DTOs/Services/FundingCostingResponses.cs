using Raldalio.Core.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Why: one line of a costing draft — a living agreement or a what-if copied from one — for the
/// screen and over the wire.
/// </summary>
public class FundingCostingDto
{
    /// <summary>
    /// One costing belongs to one service line.
    /// </summary>
    public int Id { get; set; }
    public int ServiceLineId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Note { get; set; }
    public CostingMode Mode { get; set; }
    /// <summary>
    /// SetFrom and SetWeeks are nullable; the save request says they apply to a what-if, which
    /// models against that window.
    /// </summary>
    public DateTime? SetFrom { get; set; }
    public int? SetWeeks { get; set; }
    /// <summary>
    /// The two percentages are kept beside the allocation, so the costing can be worked through
    /// again without looking them up.
    /// </summary>
    public decimal AnnualAllocation { get; set; }
    public decimal AdminPercentage { get; set; }
    public decimal BufferPercentage { get; set; }
    public List<FundingCostingLineDto> Lines { get; set; } = new();

    public DateTime CreatedAt { get; set; }
    public string? CreatedByName { get; set; }

    /// <summary>Why: the client was an allowed author, so a worker should see their hand isn't in it.</summary>
    public bool MadeByClient { get; set; }

    /// <summary>Why: when the client changed this — over what they see of themselves.</summary>
    public DateTime ModifiedAt { get; set; }
    public string? ModifiedByName { get; set; }

    /// <summary>Why: set only on copies, which come from the working costing rather than being made from scratch.</summary>
    public DateTime? CopiedAt { get; set; }
    public string? CopiedByName { get; set; }

    /// <summary>Why: in the caller's full scope — whether the caller may treat this as one of their own lines.</summary>
    public bool IsMine { get; set; }
}

/// <summary>
/// One line of a costing; hours and rate sit beside amount, so one shape can carry both an hourly
/// line and a fixed one.
/// </summary>
public class FundingCostingLineDto
{
    public CostingLineKind Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to Other, so a line sent without a category still has one.
    /// </summary>
    public PurchaseCategory Category { get; set; } = PurchaseCategory.Other;
    public decimal Amount { get; set; }
    public PurchaseFrequency Frequency { get; set; }
    public decimal Hours { get; set; }
    public decimal Rate { get; set; }

    /// <summary>
    /// Copies every field across in constructor order, so a field added here has to be added to the
    /// CostingLine constructor as well.
    /// </summary>
    public CostingLine ToLine() => new(Kind, Name, Category, Amount, Frequency, Hours, Rate);
}

/// <summary>Why: a saved costing as the app will work under: lines, the two number-maths percentages, and — for a what-if — the window it models against.</summary>
public class SaveFundingCostingRequest
{
    public string Name { get; set; } = string.Empty;
    public string? Note { get; set; }
    public CostingMode Mode { get; set; }
    public DateTime? SetFrom { get; set; }
    public int? SetWeeks { get; set; }
    public decimal AnnualAllocation { get; set; }
    public decimal AdminPercentage { get; set; }
    public decimal BufferPercentage { get; set; }
    public List<FundingCostingLineDto> Lines { get; set; } = new();
}

/// <summary>Why: what copying a costing did to the lines it was copied onto, counted by outcome.</summary>
public class CostingCopyResultDto
{
    /// <summary>
    /// Each line copied onto lands in exactly one of these four counts.
    /// </summary>
    public int Added { get; set; }
    public int Changed { get; set; }
    public int Stopped { get; set; }
    public int Unchanged { get; set; }
}
