namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// One ticked entry in the Disability/Health list.
/// </summary>
public record HealthEntryDto(int DisabilityId, string Name);
