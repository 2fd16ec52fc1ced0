namespace Raldalio.Core.Funding;

using Raldalio.Core.Enums;

/// <summary>
/// One generation's window, and what made it that.
/// </summary>
public readonly record struct GenerationPeriod(DateTime Start, DateTime End, string Why);
