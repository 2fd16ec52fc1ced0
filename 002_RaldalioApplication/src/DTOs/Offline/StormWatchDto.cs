namespace Raldalio.Application.DTOs.Offline;

/// <summary>StormWatchDto.cs.</summary>
public sealed record StormWatchDto(DateTime? UntilUtc);
