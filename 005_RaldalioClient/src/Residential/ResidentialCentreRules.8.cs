namespace Raldalio.Client.Residential;

public static partial class ResidentialCentreRules
{
    /// <summary>
    /// Minute is nullable, so an event may lack a time of day.
    /// </summary>
    private sealed record Event(int? Minute, bool Round, TodayEntry Entry);
}
