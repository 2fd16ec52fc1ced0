namespace Raldalio.Client.Funding;

/// <summary>The tone a funding or payments figure is shown in.</summary>
public enum FundingTone
{
    Neutral,
    Good,
    Warn,
    Bad,
    Muted,
    Warning,
    Success,
    Strong,
    Ok,
    Info,
    Credit,
    Attention,
    Active,
    Open,
    Readiness,
    Action = Attention,
}
