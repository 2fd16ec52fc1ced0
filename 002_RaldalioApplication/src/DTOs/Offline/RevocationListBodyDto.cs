namespace Raldalio.Application.DTOs.Offline;

/// <summary>RevocationListBodyDto.cs.</summary>
public sealed record RevocationListBodyDto(
    string Body, int Devices, IReadOnlyList<Guid>? Restored = null);
