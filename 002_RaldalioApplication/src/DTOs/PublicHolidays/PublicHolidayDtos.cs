using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// Represents detailed information about a public holiday.
/// </summary>
/// <remarks>Use this record to retrieve comprehensive details about a specific public holiday, including its
/// name, date, type, and related attributes. The DTO is typically returned by query methods that provide access to
/// holiday schedules or regional holiday information.</remarks>
/// <param name="Id">The unique identifier of the public holiday.</param>
/// <param name="Name">The name of the public holiday. Cannot be null or empty.</param>
/// <param name="Date">The date of the public holiday.</param>
/// <param name="Type">The type or category of the public holiday.</param>
/// <param name="IsMondayized">Indicates whether the public holiday is observed on Monday if it falls on another day of the week.</param>
/// <param name="IsRecurring">Indicates whether the public holiday occurs annually on the same date.</param>
/// <param name="IsActive">Indicates whether the public holiday is currently active and available for use.</param>
/// <param name="RegionId">The unique identifier of the region to which the public holiday applies, or null if the holiday is not
/// region-specific.</param>
/// <param name="RegionName">The name of the region to which the public holiday applies, or null if the holiday is not region-specific.</param>
public record PublicHolidayDetailDto(
    int Id,
    string Name,
    DateTime Date,
    PublicHolidayType Type,
    bool IsMondayized,
    bool IsRecurring,
    bool IsActive,
    int? RegionId = null,
    string? RegionName = null);

/// <summary>
/// Represents a request to create a new public holiday.
/// </summary>
/// <remarks>Use this class to specify the details of a public holiday to be added to the system. All required
/// properties must be set before submitting the request. The name must not exceed 100 characters.</remarks>
public class CreatePublicHolidayRequest
{
    /// <summary>
    /// Checked on model binding only; a name of exactly 100 characters passes, 101 fails, and an
    /// empty name is refused as well as a null one.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// A non-nullable DateTime is never null, so Required lets an omitted date through as
    /// DateTime.MinValue rather than refusing it.
    /// </summary>
    [Required]
    public DateTime Date { get; set; }

    /// <summary>
    /// Required cannot catch an omitted value on a non-nullable enum; leaving it out gives FixedDate
    /// from the initializer.
    /// </summary>
    [Required]
    public PublicHolidayType Type { get; set; } = PublicHolidayType.FixedDate;

    public bool IsMondayized { get; set; }

    public bool IsRecurring { get; set; }

    /// <summary>
    /// Null leaves the holiday tied to no region.
    /// </summary>
    public int? RegionId { get; set; }
}

/// <summary>
/// Represents the data required to update an existing public holiday entry.
/// </summary>
public class UpdatePublicHolidayRequest
{
    /// <summary>
    /// Same limit as on create: up to 100 characters, and empty is refused.
    /// </summary>
    [Required]
    [StringLength(100)]
    public string Name { get; set; } = string.Empty;

    [Required]
    public DateTime Date { get; set; }

    /// <summary>
    /// Unlike create there is no initializer, so an omitted type binds to the enum's zero value,
    /// None.
    /// </summary>
    [Required]
    public PublicHolidayType Type { get; set; }

    public bool IsMondayized { get; set; }

    public bool IsRecurring { get; set; }

    /// <summary>
    /// Defaults to true, so an update that leaves this out keeps the holiday active rather than
    /// switching it off.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public int? RegionId { get; set; }
}
