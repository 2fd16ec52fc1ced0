/*
 * Carries one screen entry: its name, a timestamp, and an optional duration in milliseconds.
 */
namespace Raldalio.Application.DTOs.Admin;

public record PageActivityDto(
    string Screen,
    DateTime Timestamp,
    int? DurationMs);
