/*
 * Immutable record that pairs a display name with an IsValraNix flag.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed record PlatformMeDto(string Name, bool IsValraNix);
