namespace Raldalio.Client.Funding;

/// <summary>The tone a funding or payments figure is shown in.</summary>
public enum FundingTone
{
    Neutral,
    Good,
    Warn,
    Bad,
    Muted,
    Strong,
    Info,
    Attention,
    Active,
    Open,
    Readiness,
    Action = Attention,
    Success = Good,
    Ok = Good,
    Warning = Warn,
    Credit = Info,
}
