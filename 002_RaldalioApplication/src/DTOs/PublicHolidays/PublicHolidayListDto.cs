using System;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// Lightweight DTO for a flat list of public holidays with optional region granularity.
/// </summary>
public record PublicHolidayListDto(
    int Id,
    string Name,
    DateTime Date,
    PublicHolidayType Type,
    bool IsMondayized,
    bool IsRecurring,
    bool IsActive,
    DateTime? StatutoryDate = null,
    int? RegionId = null,
    string? RegionName = null);
