/*
 * Carries a house fund's setup request in and its bank reference out. Every request field but On
 * is nullable, so unsupplied ones bind as null.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class FundSetupRequest
{
    public string? Name { get; set; }
    public string? BankReference { get; set; }
    public decimal? Amount { get; set; }
    public HouseFundFrequency? Frequency { get; set; }
    public DateTime? NextTopUp { get; set; }
    /// <summary>
    /// Defaults to true, so a body that omits it binds as true rather than false.
    /// </summary>
    public bool On { get; set; } = true;
    public DateTime? BasedOnModifiedAt { get; set; }
}

public sealed class FundReferenceDto
{
    public string Reference { get; set; } = null!;
}
