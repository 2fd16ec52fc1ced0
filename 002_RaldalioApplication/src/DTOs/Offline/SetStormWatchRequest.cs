namespace Raldalio.Application.DTOs.Offline;

/// <summary>SetStormWatchRequest.cs.</summary>
public sealed record SetStormWatchRequest(DateTimeOffset? Until = null);
