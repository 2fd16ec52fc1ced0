namespace Raldalio.Application.DTOs.Updates;

/// <summary>
/// The companion sheet for WhatsNew: which hubs each line was meant for.
/// </summary>
public sealed record WhatsNewAudienceRequest(IReadOnlyList<WhatsNewAudienceLine> Lines);
