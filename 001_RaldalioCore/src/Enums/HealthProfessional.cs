/*
 * Turns health-professional category and frequency values into display labels, falling back to the
 * enum member name where no custom wording exists.
 */
namespace Raldalio.Core.Enums;

public static class HealthProfessionalCategoryExtensions
{
    /// <summary>
    /// For Other, a null or whitespace otherName still shows "Other"; every other category ignores
    /// otherName.
    /// </summary>
    public static string DisplayName(this HealthProfessionalCategory category, string? otherName = null) => category switch
    {
        HealthProfessionalCategory.BloodTests => "Blood Tests",
        HealthProfessionalCategory.Other => string.IsNullOrWhiteSpace(otherName) ? "Other" : otherName,
        _ => category.ToString()
    };
}

public static class HealthProfessionalFrequencyExtensions
{
    /// <summary>
    /// A null frequency yields an empty string.
    /// </summary>
    public static string DisplayName(this HealthProfessionalFrequency? frequency) => frequency switch
    {
        HealthProfessionalFrequency.SixMonthly => "6-Monthly",
        HealthProfessionalFrequency.AsNeeded => "As Needed",
        null => string.Empty,
        _ => frequency.Value.ToString()
    };
}
