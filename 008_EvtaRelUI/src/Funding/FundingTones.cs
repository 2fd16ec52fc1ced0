using Raldalio.Client.Funding;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Null for any unmapped tone, so callers must allow for no class suffix.
/// </summary>
public static class FundingTones
{
    /// Map the shared semantic tone to a skin class suffix.
    public static string? Key(FundingTone tone) => tone switch
    {
        FundingTone.Success => "good",
        FundingTone.Warning => "warn",
        FundingTone.Bad => "bad",
        FundingTone.Neutral => "muted",
        FundingTone.Credit => "info",
        _ => null
    };
}
