namespace Raldalio.Core.Audit;

/// <summary>Where a line of a person's history comes from.</summary>
public enum HistorySource
{
    Profile,
    Teams,
    Funding,
    Access,
    Comms,
}
