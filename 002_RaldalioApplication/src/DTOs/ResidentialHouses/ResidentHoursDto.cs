namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>
/// A resident's daily support commitment.
/// </summary>
public sealed class ResidentHoursDto
{
    /// <summary>
    /// The hours a week.
    /// </summary>
    public decimal? HoursPerWeek { get; set; }

    /// <summary>
    /// From when.
    /// </summary>
    public DateTime? From { get; set; }

    /// <summary>
    /// A future line, when one is set.
    /// </summary>
    public decimal? NextHoursPerWeek { get; set; }

    /// <summary>
    /// The day from which it is owed.
    /// </summary>
    public DateTime? NextFrom { get; set; }
}
