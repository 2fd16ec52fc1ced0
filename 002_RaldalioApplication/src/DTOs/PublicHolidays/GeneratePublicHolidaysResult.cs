using System.Collections.Generic;

namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// Immutable result of generating public holidays.
/// </summary>
public record GeneratePublicHolidaysResult(
    int Created,
    int Skipped,
    List<GeneratedHolidayDto> CreatedHolidays,
    List<GeneratedHolidayDto> SkippedHolidays);
