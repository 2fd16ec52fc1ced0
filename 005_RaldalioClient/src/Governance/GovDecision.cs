using Raldalio.Application.DTOs.Governance;

namespace Raldalio.Client.Governance;

/// <summary>A decision recorded at a governance meeting, with the meeting it was taken at.</summary>
public sealed record GovDecision(
    int ItemId,
    string Ref,
    string Text,
    string Topic,
    GovMeetingDto Meeting);
