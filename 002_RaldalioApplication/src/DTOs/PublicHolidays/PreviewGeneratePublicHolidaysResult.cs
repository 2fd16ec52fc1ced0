using System.Collections.Generic;

namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// Dry-run result: what WOULD be created and what already exists.
/// </summary>
public record PreviewGeneratePublicHolidaysResult(
    List<GeneratedHolidayDto> ToCreate,
    List<GeneratedHolidayDto> AlreadyExists);
