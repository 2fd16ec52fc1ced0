namespace Raldalio.Core.Funding;

/// <summary>
/// Why an adjustment cannot be raised yet: what is missing, the plain answer to why, the state it
/// leaves the adjustment in, and the one thing that would open a working.
/// </summary>
public sealed record AdjustmentRefusal(string Title, string Why, string State, string Next);
