namespace Raldalio.Application.DTOs.Teams;

/// <summary>Declining an ask to cover, with the reason given, if any.</summary>
public sealed record LeaveCoverDeclineRequest(string? Reason);

/// <summary>Ending a cover; with no date it ends now.</summary>
public sealed record LeaveCoverEndRequest(DateTime? EndAfter);
