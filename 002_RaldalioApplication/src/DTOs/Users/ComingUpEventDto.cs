using System;

namespace Raldalio.Application.DTOs.Users;

/// <summary>One upcoming life event in the Coming Up section:
/// its kind, date, days until it and, for anniversaries, the years.</summary>
public record ComingUpEventDto(string Kind, DateTime Date, int Days, int? Years);
