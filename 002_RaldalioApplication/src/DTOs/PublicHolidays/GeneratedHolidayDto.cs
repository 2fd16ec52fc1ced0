using System;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// Describes a single generated holiday.
/// Used both for the preview step (before writing) and for reporting the created/skipped lists.
/// </summary>
public record GeneratedHolidayDto(
    string Name,
    DateTime Date,
    PublicHolidayType Type,
    bool IsMondayized,
    bool IsRecurring,
    string? RegionName = null);
