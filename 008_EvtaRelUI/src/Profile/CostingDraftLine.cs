/*
 * Holds one editable costing line as a mutable record, so two lines with equal property values
 * compare equal.
 */
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Profile;

namespace EvtaRel.UI.Profile
{
public sealed record CostingDraftLine
{
    public CostingLineKind Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Category starts at Misc, while Kind and Frequency start at their enums' zero value.
    /// </summary>
    public PurchaseCategory Category { get; set; } = PurchaseCategory.Misc;
    public decimal Amount { get; set; }
    public PurchaseFrequency Frequency { get; set; }
    public decimal Hours { get; set; }
    public decimal Rate { get; set; }
    public bool FromPlan { get; set; }
}
}
